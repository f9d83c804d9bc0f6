-- Definições de campos da versão MS51: tabelas, descrições (1 pt, 2 en, 3 fr, 4 es) e campos.
-- FDKey 'S' marca os campos da chave; FDType: NUM número, DAT data yyyyMMdd, HOR hora HHmmss, TXT texto.
CREATE TABLE MSVERSIONS (VSVersion TEXT PRIMARY KEY, VSDesc TEXT);
INSERT INTO MSVERSIONS VALUES ('MS51', 'MSS 5.1');
CREATE TABLE MSTABLES (TBVersion TEXT, TBTableID TEXT, TBDesc1 TEXT, TBDesc2 TEXT, TBDesc3 TEXT, TBDesc4 TEXT, PRIMARY KEY (TBVersion, TBTableID));
CREATE TABLE MSFIELDS (FDVersion TEXT, FDTableID TEXT, FDIdx INTEGER, FDField TEXT, FDKey TEXT, FDLen INTEGER, FDType TEXT, PRIMARY KEY (FDVersion, FDTableID, FDIdx));
INSERT INTO MSTABLES VALUES ('MS51', 'DCC', 'Cabeçalhos de documentos', 'Document headers', 'En-têtes de documents', 'Cabeceras de documentos');
INSERT INTO MSFIELDS VALUES
('MS51','DCC',1,'DCCEXR','S',4,'TXT'),
('MS51','DCC',2,'DCCTPD','S',3,'TXT'),
('MS51','DCC',3,'DCCSER','S',3,'TXT'),
('MS51','DCC',4,'DCCNDC','S',10,'NUM'),
('MS51','DCC',5,'DCCDTA','N',8,'DAT'),
('MS51','DCC',6,'DCCHOR','N',6,'HOR'),
('MS51','DCC',7,'DCCCLI','N',15,'TXT'),
('MS51','DCC',8,'DCCLCE','N',10,'TXT'),
('MS51','DCC',9,'DCCTIP','N',1,'TXT'),
('MS51','DCC',10,'DCCARO','N',10,'TXT'),
('MS51','DCC',11,'DCCARD','N',10,'TXT'),
('MS51','DCC',12,'DCCTOT','N',15,'NUM'),
('MS51','DCC',13,'DCCDSC','N',15,'NUM'),
('MS51','DCC',14,'DCCIVA','N',15,'NUM'),
('MS51','DCC',15,'DCCFCH','N',1,'TXT'),
('MS51','DCC',16,'DCCANU','N',1,'TXT'),
('MS51','DCC',17,'DCCLUS','N',20,'TXT'),
('MS51','DCC',18,'DCCDUA','N',8,'DAT'),
('MS51','DCC',19,'DCCHUA','N',6,'HOR'),
('MS51','DCC',20,'DCCEDI','N',4,'TXT'),
('MS51','DCC',21,'DCCTDI','N',3,'TXT'),
('MS51','DCC',22,'DCCSDI','N',3,'TXT'),
('MS51','DCC',23,'DCCNDI','N',10,'NUM'),
('MS51','DCC',24,'DCCMIN','N',100,'TXT'),
('MS51','DCC',25,'DCCOBS','N',250,'TXT'),
('MS51','DCC',26,'DCCACL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'DCL', 'Linhas de documentos', 'Document lines', 'Lignes de documents', 'Líneas de documentos');
INSERT INTO MSFIELDS VALUES
('MS51','DCL',1,'DCLEXR','S',4,'TXT'),
('MS51','DCL',2,'DCLTPD','S',3,'TXT'),
('MS51','DCL',3,'DCLSER','S',3,'TXT'),
('MS51','DCL',4,'DCLNDC','S',10,'NUM'),
('MS51','DCL',5,'DCLLIN','S',5,'NUM'),
('MS51','DCL',6,'DCLART','N',20,'TXT'),
('MS51','DCL',7,'DCLDSC','N',60,'TXT'),
('MS51','DCL',8,'DCLQTD','N',15,'NUM'),
('MS51','DCL',9,'DCLUNI','N',5,'TXT'),
('MS51','DCL',10,'DCLPRC','N',15,'NUM'),
('MS51','DCL',11,'DCLDS1','N',6,'NUM'),
('MS51','DCL',12,'DCLDS2','N',6,'NUM'),
('MS51','DCL',13,'DCLIVA','N',6,'NUM'),
('MS51','DCL',14,'DCLTOT','N',15,'NUM'),
('MS51','DCL',15,'DCLARM','N',10,'TXT'),
('MS51','DCL',16,'DCLACL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'DCT', 'Lotes e números de série', 'Lots and serial numbers', 'Lots et numéros de série', 'Lotes y números de serie');
INSERT INTO MSFIELDS VALUES
('MS51','DCT',1,'DCTEXR','S',4,'TXT'),
('MS51','DCT',2,'DCTTPD','S',3,'TXT'),
('MS51','DCT',3,'DCTSER','S',3,'TXT'),
('MS51','DCT',4,'DCTNDC','S',10,'NUM'),
('MS51','DCT',5,'DCTLIN','S',5,'NUM'),
('MS51','DCT',6,'DCTIDX','S',5,'NUM'),
('MS51','DCT',7,'DCTLOT','N',30,'TXT'),
('MS51','DCT',8,'DCTNSR','N',30,'TXT'),
('MS51','DCT',9,'DCTQTD','N',15,'NUM'),
('MS51','DCT',10,'DCTVAL','N',8,'DAT');
INSERT INTO MSTABLES VALUES ('MS51', 'DCG', 'Grelhas de artigos', 'Item grids', 'Grilles d''articles', 'Rejillas de artículos');
INSERT INTO MSFIELDS VALUES
('MS51','DCG',1,'DCGEXR','S',4,'TXT'),
('MS51','DCG',2,'DCGTPD','S',3,'TXT'),
('MS51','DCG',3,'DCGSER','S',3,'TXT'),
('MS51','DCG',4,'DCGNDC','S',10,'NUM'),
('MS51','DCG',5,'DCGLIN','S',5,'NUM'),
('MS51','DCG',6,'DCGIDX','S',5,'NUM'),
('MS51','DCG',7,'DCGART','N',20,'TXT'),
('MS51','DCG',8,'DCGQTD','N',15,'NUM'),
('MS51','DCG',9,'DCGPRC','N',15,'NUM');
INSERT INTO MSTABLES VALUES ('MS51', 'DCP', 'Pagamentos de documentos', 'Document payments', 'Paiements de documents', 'Pagos de documentos');
INSERT INTO MSFIELDS VALUES
('MS51','DCP',1,'DCPEXR','S',4,'TXT'),
('MS51','DCP',2,'DCPTPD','S',3,'TXT'),
('MS51','DCP',3,'DCPSER','S',3,'TXT'),
('MS51','DCP',4,'DCPNDC','S',10,'NUM'),
('MS51','DCP',5,'DCPIDX','S',5,'NUM'),
('MS51','DCP',6,'DCPMPG','N',5,'TXT'),
('MS51','DCP',7,'DCPVAL','N',15,'NUM'),
('MS51','DCP',8,'DCPREF','N',30,'TXT'),
('MS51','DCP',9,'DCPDTV','N',8,'DAT');
INSERT INTO MSTABLES VALUES ('MS51', 'DEC', 'Campos extra de cabeçalhos', 'Header extra fields', 'Champs supplémentaires d''en-têtes', 'Campos extra de cabeceras');
INSERT INTO MSFIELDS VALUES
('MS51','DEC',1,'DECEXR','S',4,'TXT'),
('MS51','DEC',2,'DECTPD','S',3,'TXT'),
('MS51','DEC',3,'DECSER','S',3,'TXT'),
('MS51','DEC',4,'DECNDC','S',10,'NUM'),
('MS51','DEC',5,'DECIDX','S',5,'NUM'),
('MS51','DEC',6,'DECCMP','N',20,'TXT'),
('MS51','DEC',7,'DECVAL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'DED', 'Campos extra de linhas', 'Line extra fields', 'Champs supplémentaires de lignes', 'Campos extra de líneas');
INSERT INTO MSFIELDS VALUES
('MS51','DED',1,'DEDEXR','S',4,'TXT'),
('MS51','DED',2,'DEDTPD','S',3,'TXT'),
('MS51','DED',3,'DEDSER','S',3,'TXT'),
('MS51','DED',4,'DEDNDC','S',10,'NUM'),
('MS51','DED',5,'DEDLIN','S',5,'NUM'),
('MS51','DED',6,'DEDIDX','S',5,'NUM'),
('MS51','DED',7,'DEDCMP','N',20,'TXT'),
('MS51','DED',8,'DEDVAL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'RCC', 'Cabeçalhos de recibos', 'Receipt headers', 'En-têtes de reçus', 'Cabeceras de recibos');
INSERT INTO MSFIELDS VALUES
('MS51','RCC',1,'RCCEXR','S',4,'TXT'),
('MS51','RCC',2,'RCCTPD','S',3,'TXT'),
('MS51','RCC',3,'RCCSER','S',3,'TXT'),
('MS51','RCC',4,'RCCNDC','S',10,'NUM'),
('MS51','RCC',5,'RCCDTA','N',8,'DAT'),
('MS51','RCC',6,'RCCHOR','N',6,'HOR'),
('MS51','RCC',7,'RCCCLI','N',15,'TXT'),
('MS51','RCC',8,'RCCTOT','N',15,'NUM'),
('MS51','RCC',9,'RCCANU','N',1,'TXT'),
('MS51','RCC',10,'RCCOBS','N',250,'TXT'),
('MS51','RCC',11,'RCCACL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'RCL', 'Linhas de recibos', 'Receipt lines', 'Lignes de reçus', 'Líneas de recibos');
INSERT INTO MSFIELDS VALUES
('MS51','RCL',1,'RCLEXR','S',4,'TXT'),
('MS51','RCL',2,'RCLTPD','S',3,'TXT'),
('MS51','RCL',3,'RCLSER','S',3,'TXT'),
('MS51','RCL',4,'RCLNDC','S',10,'NUM'),
('MS51','RCL',5,'RCLLIN','S',5,'NUM'),
('MS51','RCL',6,'RCLDEX','N',4,'TXT'),
('MS51','RCL',7,'RCLDTP','N',3,'TXT'),
('MS51','RCL',8,'RCLDSR','N',3,'TXT'),
('MS51','RCL',9,'RCLDND','N',10,'NUM'),
('MS51','RCL',10,'RCLVAL','N',15,'NUM'),
('MS51','RCL',11,'RCLDSC','N',15,'NUM');
INSERT INTO MSTABLES VALUES ('MS51', 'RCI', 'IVA de recibos', 'Receipt VAT', 'TVA de reçus', 'IVA de recibos');
INSERT INTO MSFIELDS VALUES
('MS51','RCI',1,'RCIEXR','S',4,'TXT'),
('MS51','RCI',2,'RCITPD','S',3,'TXT'),
('MS51','RCI',3,'RCISER','S',3,'TXT'),
('MS51','RCI',4,'RCINDC','S',10,'NUM'),
('MS51','RCI',5,'RCILIN','S',5,'NUM'),
('MS51','RCI',6,'RCIIDX','S',5,'NUM'),
('MS51','RCI',7,'RCITAX','N',6,'NUM'),
('MS51','RCI',8,'RCIBAS','N',15,'NUM'),
('MS51','RCI',9,'RCIVAL','N',15,'NUM');
INSERT INTO MSTABLES VALUES ('MS51', 'RCP', 'Pagamentos de recibos', 'Receipt payments', 'Paiements de reçus', 'Pagos de recibos');
INSERT INTO MSFIELDS VALUES
('MS51','RCP',1,'RCPEXR','S',4,'TXT'),
('MS51','RCP',2,'RCPTPD','S',3,'TXT'),
('MS51','RCP',3,'RCPSER','S',3,'TXT'),
('MS51','RCP',4,'RCPNDC','S',10,'NUM'),
('MS51','RCP',5,'RCPIDX','S',5,'NUM'),
('MS51','RCP',6,'RCPMPG','N',5,'TXT'),
('MS51','RCP',7,'RCPVAL','N',15,'NUM'),
('MS51','RCP',8,'RCPREF','N',30,'TXT'),
('MS51','RCP',9,'RCPDTV','N',8,'DAT');
INSERT INTO MSTABLES VALUES ('MS51', 'CLI', 'Clientes', 'Customers', 'Clients', 'Clientes');
INSERT INTO MSFIELDS VALUES
('MS51','CLI',1,'CLICOD','S',15,'TXT'),
('MS51','CLI',2,'CLINOM','N',60,'TXT'),
('MS51','CLI',3,'CLITIP','N',1,'TXT'),
('MS51','CLI',4,'CLINIF','N',20,'TXT'),
('MS51','CLI',5,'CLIMOR','N',60,'TXT'),
('MS51','CLI',6,'CLILOC','N',40,'TXT'),
('MS51','CLI',7,'CLICPT','N',10,'TXT'),
('MS51','CLI',8,'CLITEL','N',20,'TXT'),
('MS51','CLI',9,'CLIEML','N',60,'TXT'),
('MS51','CLI',10,'CLIACL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'LCE', 'Locais de entrega', 'Delivery places', 'Lieux de livraison', 'Lugares de entrega');
INSERT INTO MSFIELDS VALUES
('MS51','LCE',1,'LCECLI','S',15,'TXT'),
('MS51','LCE',2,'LCELCE','S',10,'TXT'),
('MS51','LCE',3,'LCEDSC','N',60,'TXT'),
('MS51','LCE',4,'LCEMOR','N',60,'TXT'),
('MS51','LCE',5,'LCELOC','N',40,'TXT'),
('MS51','LCE',6,'LCECPT','N',10,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'CNT', 'Contactos', 'Contacts', 'Contacts', 'Contactos');
INSERT INTO MSFIELDS VALUES
('MS51','CNT',1,'CNTCLI','S',15,'TXT'),
('MS51','CNT',2,'CNTCID','S',5,'NUM'),
('MS51','CNT',3,'CNTNOM','N',60,'TXT'),
('MS51','CNT',4,'CNTTEL','N',20,'TXT'),
('MS51','CNT',5,'CNTEML','N',60,'TXT'),
('MS51','CNT',6,'CNTCRG','N',40,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'DIA', 'Relatórios diários', 'Day reports', 'Rapports journaliers', 'Informes diarios');
INSERT INTO MSFIELDS VALUES
('MS51','DIA',1,'DIADTI','S',8,'DAT'),
('MS51','DIA',2,'DIAHRI','S',6,'HOR'),
('MS51','DIA',3,'DIADTF','N',8,'DAT'),
('MS51','DIA',4,'DIAHRF','N',6,'HOR'),
('MS51','DIA',5,'DIAKMI','N',10,'NUM'),
('MS51','DIA',6,'DIAKMF','N',10,'NUM'),
('MS51','DIA',7,'DIAOBS','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'SRV', 'Serviços', 'Services', 'Services', 'Servicios');
INSERT INTO MSFIELDS VALUES
('MS51','SRV',1,'SRVEXR','S',4,'TXT'),
('MS51','SRV',2,'SRVSER','S',3,'TXT'),
('MS51','SRV',3,'SRVNDC','S',10,'NUM'),
('MS51','SRV',4,'SRVDTA','N',8,'DAT'),
('MS51','SRV',5,'SRVHOR','N',6,'HOR'),
('MS51','SRV',6,'SRVCLI','N',15,'TXT'),
('MS51','SRV',7,'SRVEQP','N',30,'TXT'),
('MS51','SRV',8,'SRVDSC','N',250,'TXT'),
('MS51','SRV',9,'SRVACL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'SEQ', 'Equipamentos de serviços', 'Service equipment', 'Équipements de services', 'Equipos de servicios');
INSERT INTO MSFIELDS VALUES
('MS51','SEQ',1,'SEQEXR','S',4,'TXT'),
('MS51','SEQ',2,'SEQSER','S',3,'TXT'),
('MS51','SEQ',3,'SEQNDC','S',10,'NUM'),
('MS51','SEQ',4,'SEQIDX','S',5,'NUM'),
('MS51','SEQ',5,'SEQEQP','N',30,'TXT'),
('MS51','SEQ',6,'SEQDSC','N',60,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'SIT', 'Intervenções', 'Interventions', 'Interventions', 'Intervenciones');
INSERT INTO MSFIELDS VALUES
('MS51','SIT',1,'SITEXR','S',4,'TXT'),
('MS51','SIT',2,'SITSER','S',3,'TXT'),
('MS51','SIT',3,'SITNDC','S',10,'NUM'),
('MS51','SIT',4,'SITIDX','S',5,'NUM'),
('MS51','SIT',5,'SITDTI','N',8,'DAT'),
('MS51','SIT',6,'SITHRI','N',6,'HOR'),
('MS51','SIT',7,'SITDTF','N',8,'DAT'),
('MS51','SIT',8,'SITHRF','N',6,'HOR'),
('MS51','SIT',9,'SITTEC','N',10,'TXT'),
('MS51','SIT',10,'SITDSC','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'SMT', 'Materiais de intervenções', 'Intervention materials', 'Matériels d''interventions', 'Materiales de intervenciones');
INSERT INTO MSFIELDS VALUES
('MS51','SMT',1,'SMTEXR','S',4,'TXT'),
('MS51','SMT',2,'SMTSER','S',3,'TXT'),
('MS51','SMT',3,'SMTNDC','S',10,'NUM'),
('MS51','SMT',4,'SMTIDX','S',5,'NUM'),
('MS51','SMT',5,'SMTART','N',20,'TXT'),
('MS51','SMT',6,'SMTQTD','N',15,'NUM'),
('MS51','SMT',7,'SMTLOT','N',30,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'SLN', 'Lotes de materiais', 'Material lots', 'Lots de matériels', 'Lotes de materiales');
INSERT INTO MSFIELDS VALUES
('MS51','SLN',1,'SLNEXR','S',4,'TXT'),
('MS51','SLN',2,'SLNSER','S',3,'TXT'),
('MS51','SLN',3,'SLNNDC','S',10,'NUM'),
('MS51','SLN',4,'SLNIDX','S',5,'NUM'),
('MS51','SLN',5,'SLNLIN','S',5,'NUM'),
('MS51','SLN',6,'SLNLOT','N',30,'TXT'),
('MS51','SLN',7,'SLNQTD','N',15,'NUM');
INSERT INTO MSTABLES VALUES ('MS51', 'DPS', 'Despesas', 'Expenses', 'Dépenses', 'Gastos');
INSERT INTO MSFIELDS VALUES
('MS51','DPS',1,'DPSTDP','S',5,'TXT'),
('MS51','DPS',2,'DPSNUM','S',10,'NUM'),
('MS51','DPS',3,'DPSDTA','N',8,'DAT'),
('MS51','DPS',4,'DPSVAL','N',15,'NUM'),
('MS51','DPS',5,'DPSDSC','N',60,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'VIS', 'Visitas', 'Visits', 'Visites', 'Visitas');
INSERT INTO MSFIELDS VALUES
('MS51','VIS',1,'VISDTI','S',8,'DAT'),
('MS51','VIS',2,'VISHRI','S',6,'HOR'),
('MS51','VIS',3,'VISDTF','N',8,'DAT'),
('MS51','VIS',4,'VISHRF','N',6,'HOR'),
('MS51','VIS',5,'VISTIP','N',5,'TXT'),
('MS51','VIS',6,'VISCLI','N',15,'TXT'),
('MS51','VIS',7,'VISLCE','N',10,'TXT'),
('MS51','VIS',8,'VISSTS','N',1,'TXT'),
('MS51','VIS',9,'VISGP1','N',20,'TXT'),
('MS51','VIS',10,'VISGP2','N',20,'TXT'),
('MS51','VIS',11,'VISGP3','N',20,'TXT'),
('MS51','VIS',12,'VISGPT','N',20,'TXT'),
('MS51','VIS',13,'VISGTS','N',20,'TXT'),
('MS51','VIS',14,'VISRIE','N',5,'TXT'),
('MS51','VIS',15,'VISRIS','N',5,'TXT'),
('MS51','VIS',16,'VISRIN','N',60,'TXT'),
('MS51','VIS',17,'VISRFE','N',5,'TXT'),
('MS51','VIS',18,'VISRFS','N',5,'TXT'),
('MS51','VIS',19,'VISRFN','N',60,'TXT'),
('MS51','VIS',20,'VISSU1','N',60,'TXT'),
('MS51','VIS',21,'VISSU2','N',60,'TXT'),
('MS51','VIS',22,'VISSU3','N',60,'TXT'),
('MS51','VIS',23,'VISLUS','N',20,'TXT'),
('MS51','VIS',24,'VISVEN','N',15,'NUM'),
('MS51','VIS',25,'VISRTC','N',10,'TXT'),
('MS51','VIS',26,'VISRTL','N',10,'TXT'),
('MS51','VIS',27,'VISACL','N',250,'TXT'),
('MS51','VIS',28,'VISC01','N',60,'TXT'),
('MS51','VIS',29,'VISC02','N',60,'TXT'),
('MS51','VIS',30,'VISC03','N',60,'TXT'),
('MS51','VIS',31,'VISC04','N',60,'TXT'),
('MS51','VIS',32,'VISC05','N',60,'TXT'),
('MS51','VIS',33,'VISC06','N',60,'TXT'),
('MS51','VIS',34,'VISC07','N',60,'TXT'),
('MS51','VIS',35,'VISC08','N',60,'TXT'),
('MS51','VIS',36,'VISC09','N',60,'TXT'),
('MS51','VIS',37,'VISC10','N',60,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'RTV', 'Visitas da rota', 'Route visits', 'Visites de la tournée', 'Visitas de la ruta');
INSERT INTO MSFIELDS VALUES
('MS51','RTV',1,'RTVDTV','S',8,'DAT'),
('MS51','RTV',2,'RTVTPV','S',5,'TXT'),
('MS51','RTV',3,'RTVCLI','S',15,'TXT'),
('MS51','RTV',4,'RTVLCE','N',10,'TXT'),
('MS51','RTV',5,'RTVHOR','N',6,'HOR'),
('MS51','RTV',6,'RTVOBS','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'AGD', 'Agenda', 'Schedule', 'Agenda', 'Agenda');
INSERT INTO MSFIELDS VALUES
('MS51','AGD',1,'AGDDTA','S',8,'DAT'),
('MS51','AGD',2,'AGDHOR','S',6,'HOR'),
('MS51','AGD',3,'AGDCLI','N',15,'TXT'),
('MS51','AGD',4,'AGDDSC','N',250,'TXT'),
('MS51','AGD',5,'AGDDUR','N',5,'NUM');
INSERT INTO MSTABLES VALUES ('MS51', 'USM', 'Utilizadores MyMSS', 'MyMSS users', 'Utilisateurs MyMSS', 'Usuarios MyMSS');
INSERT INTO MSFIELDS VALUES
('MS51','USM',1,'USMUSR','S',60,'TXT'),
('MS51','USM',2,'USMNOM','N',60,'TXT'),
('MS51','USM',3,'USMPWD','N',250,'TXT'),
('MS51','USM',4,'USMSLT','N',60,'TXT'),
('MS51','USM',5,'USMPTM','N',20,'TXT'),
('MS51','USM',6,'USMPWE','N',1,'TXT'),
('MS51','USM',7,'USMPUB','N',250,'TXT'),
('MS51','USM',8,'USMPRI','N',250,'TXT'),
('MS51','USM',9,'USMSTP','N',20,'TXT'),
('MS51','USM',10,'USMEML','N',60,'TXT'),
('MS51','USM',11,'USMTEL','N',20,'TXT'),
('MS51','USM',12,'USMCLI','N',15,'TXT'),
('MS51','USM',13,'USMACL','N',250,'TXT'),
('MS51','USM',14,'USMPWT','N',20,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'TEM', 'Parâmetros MyMSS', 'MyMSS parameters', 'Paramètres MyMSS', 'Parámetros MyMSS');
INSERT INTO MSFIELDS VALUES
('MS51','TEM',1,'TEMUSM','S',60,'TXT'),
('MS51','TEM',2,'TEMPAR','S',30,'TXT'),
('MS51','TEM',3,'TEMVAL','N',250,'TXT'),
('MS51','TEM',4,'TEMACL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'MVD', 'Linhas de marcação de visitas', 'Visit markup lines', 'Lignes de balisage des visites', 'Líneas de marcado de visitas');
INSERT INTO MSFIELDS VALUES
('MS51','MVD',1,'MVDCOD','S',10,'TXT'),
('MS51','MVD',2,'MVDLIN','S',5,'NUM'),
('MS51','MVD',3,'MVDLBP','N',60,'TXT'),
('MS51','MVD',4,'MVDTPP','N',250,'TXT'),
('MS51','MVD',5,'MVDMXR','N',5,'NUM'),
('MS51','MVD',6,'MVDOPC','N',250,'TXT'),
('MS51','MVD',7,'MVDACL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'ART', 'Artigos', 'Items', 'Articles', 'Artículos');
INSERT INTO MSFIELDS VALUES
('MS51','ART',1,'ARTCOD','S',20,'TXT'),
('MS51','ART',2,'ARTDSC','N',60,'TXT'),
('MS51','ART',3,'ARTUNI','N',5,'TXT'),
('MS51','ART',4,'ARTPRC','N',15,'NUM'),
('MS51','ART',5,'ARTIVA','N',6,'NUM'),
('MS51','ART',6,'ARTFAM','N',10,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'TPD', 'Tipos de documento', 'Document types', 'Types de document', 'Tipos de documento');
INSERT INTO MSFIELDS VALUES
('MS51','TPD',1,'TPDCOD','S',3,'TXT'),
('MS51','TPD',2,'TPDTER','S',5,'NUM'),
('MS51','TPD',3,'TPDDSC','N',40,'TXT'),
('MS51','TPD',4,'TPDSER','N',3,'TXT'),
('MS51','TPD',5,'TPDULN','N',10,'NUM'),
('MS51','TPD',6,'TPDPNS','N',10,'NUM'),
('MS51','TPD',7,'TPDTIP','N',1,'TXT'),
('MS51','TPD',8,'TPDARO','N',10,'TXT'),
('MS51','TPD',9,'TPDARD','N',10,'TXT'),
('MS51','TPD',10,'TPDEDV','N',1,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'TER', 'Parâmetros de terminais', 'Terminal parameters', 'Paramètres des terminaux', 'Parámetros de terminales');
INSERT INTO MSFIELDS VALUES
('MS51','TER',1,'TERTER','S',5,'NUM'),
('MS51','TER',2,'TERPAR','S',20,'TXT'),
('MS51','TER',3,'TERVAL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'USR', 'Utilizadores', 'Users', 'Utilisateurs', 'Usuarios');
INSERT INTO MSFIELDS VALUES
('MS51','USR',1,'USRUSR','S',20,'TXT'),
('MS51','USR',2,'USRNOM','N',60,'TXT'),
('MS51','USR',3,'USRVND','N',10,'TXT'),
('MS51','USR',4,'USRACL','N',250,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'PAG', 'Modos de pagamento', 'Payment methods', 'Modes de paiement', 'Formas de pago');
INSERT INTO MSFIELDS VALUES
('MS51','PAG',1,'PAGCOD','S',5,'TXT'),
('MS51','PAG',2,'PAGDSC','N',40,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'CVD', 'Condições de venda', 'Sales terms', 'Conditions de vente', 'Condiciones de venta');
INSERT INTO MSFIELDS VALUES
('MS51','CVD',1,'CVDCOD','S',5,'TXT'),
('MS51','CVD',2,'CVDDSC','N',40,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'ZON', 'Zonas', 'Zones', 'Zones', 'Zonas');
INSERT INTO MSFIELDS VALUES
('MS51','ZON',1,'ZONCOD','S',5,'TXT'),
('MS51','ZON',2,'ZONDSC','N',40,'TXT');
INSERT INTO MSTABLES VALUES ('MS51', 'CBC', 'Cabeçalhos de cobranças', 'Collection headers', 'En-têtes d''encaissements', 'Cabeceras de cobros');
INSERT INTO MSFIELDS VALUES
('MS51','CBC',1,'CBCEXR','S',4,'TXT'),
('MS51','CBC',2,'CBCTPD','S',3,'TXT'),
('MS51','CBC',3,'CBCSER','S',3,'TXT'),
('MS51','CBC',4,'CBCNDC','S',10,'NUM'),
('MS51','CBC',5,'CBCDTA','N',8,'DAT'),
('MS51','CBC',6,'CBCCLI','N',15,'TXT'),
('MS51','CBC',7,'CBCTOT','N',15,'NUM');
INSERT INTO MSTABLES VALUES ('MS51', 'CBD', 'Linhas de cobranças', 'Collection lines', 'Lignes d''encaissements', 'Líneas de cobros');
INSERT INTO MSFIELDS VALUES
('MS51','CBD',1,'CBDEXR','S',4,'TXT'),
('MS51','CBD',2,'CBDTPD','S',3,'TXT'),
('MS51','CBD',3,'CBDSER','S',3,'TXT'),
('MS51','CBD',4,'CBDNDC','S',10,'NUM'),
('MS51','CBD',5,'CBDLIN','S',5,'NUM'),
('MS51','CBD',6,'CBDDEX','N',4,'TXT'),
('MS51','CBD',7,'CBDDTP','N',3,'TXT'),
('MS51','CBD',8,'CBDDSR','N',3,'TXT'),
('MS51','CBD',9,'CBDDND','N',10,'NUM'),
('MS51','CBD',10,'CBDVAL','N',15,'NUM');
INSERT INTO MSTABLES VALUES ('MS51', 'CBP', 'Pagamentos de cobranças', 'Collection payments', 'Paiements d''encaissements', 'Pagos de cobros');
INSERT INTO MSFIELDS VALUES
('MS51','CBP',1,'CBPEXR','S',4,'TXT'),
('MS51','CBP',2,'CBPTPD','S',3,'TXT'),
('MS51','CBP',3,'CBPSER','S',3,'TXT'),
('MS51','CBP',4,'CBPNDC','S',10,'NUM'),
('MS51','CBP',5,'CBPIDX','S',5,'NUM'),
('MS51','CBP',6,'CBPMPG','N',5,'TXT'),
('MS51','CBP',7,'CBPVAL','N',15,'NUM');
