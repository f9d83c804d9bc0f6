/*
 * Sends locally captured documents, visits, agenda entries and services to the ERP back end chosen
 * by the CFGERPCode parameter, by handing each record to the integration class for that ERP. Each
 * of the four methods reads its parameters through cDatabase.pGetParValue, then switches on the
 * ERP code and, for documents, on the DOCCateg value of the document type row. Each method returns
 * true when the ERP code or category has no handler, so an unhandled case reports success without
 * sending anything. Otherwise the method passes back the handler's result, with sMsg carrying the
 * message text. The cSageX3 branches differ: they build a command string, split it on
 * cStrings.sMSSSEP and run each piece inside one ERP transaction. They roll back on the first
 * failure. Shared state comes from cDatabase (current salesman, sync terminal, database handles),
 * TRFDataSet and sMSSProductVersion.
 */
using MSSArtsoft;
using MSSDatabase;
using MSSDefinitions;
using MSSDriver;
using MSSDUtils;
using MSSEticadata19;
using MSSPrimavera10;
using MSSPrimavera9;
using MSSSage100c;
using MSSSageBusiness;
using MSSSage50c;
using MSSSageRetail;
using MSSSageX3;
using MSSSendys;
using MSSXD;
using System;
using System.Data;
using System.Data.Odbc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ToPC
{
    /// <summary>
    /// Lógica interior para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Integra documento ao ERP
        /// </summary>
        /// <param name="drDocType">Documento a Integrar</param>
        /// <param name="dtLinhas">Linhas do documento</param>
        /// <param name="dtLotes">Lotes do documento</param>
        /// <param name="dtGrelhas">Grelhas do documento</param>
        /// <param name="dtPagamentos">Pagamentos do documento</param>
        /// <param name="sMsg">Mensagem de erro</param>
        /// <returns>Retorna true ou false</returns>
        private bool pToPCERP_IntegraDoc(DataRow drDocType, DataRow drRecordToWork, DataRow[] dtLinhas, DataTable dtLotes, DataTable dtGrelhas, DataRow[] dtPagamentos, DataTable dtPagsIVA  , out string sMsg)
        {
            // sMsg is an out parameter, so it is set before any branch can return. The handlers
            // receive it by ref and may overwrite it with their own text.
            sMsg = "";
            string sCmdText = "";
            string sStatement;
            int i;
            // The ERP code is compared as a string. "1" and "01" therefore count as different
            // codes, and an unlisted code falls to the default and returns true.
            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "1":  //ARTSOFT
                    // sPath from CFGPathAPI is used only by pDocInsertDocum. The ASCII and receipt
                    // handlers do not take it.
                    string sPath = cDatabase.pGetParValue("CFGPathAPI");

                    // iErrorCode is passed by ref so pDocInsertDocum can report a numeric code.
                    // This method discards it and reports only through sMsg and the bool result.
                    int iErrorCode = 0;
                    // DOCCateg values in this method follow the labels on the case "9" branch: "1"
                    // stock, "2" order, "3" sale, "4" receipt, "5" supplier order, "6" purchase.
                    switch (drDocType["DOCCateg"].ToString())
                    {
                        case "2":
                            // Category "2" goes through pDocASCII only when CFGArtImportDocAscii
                            // is exactly "1". Any other value, empty included, breaks out of the
                            // inner switch and reaches the pDocInsertDocum call after it.
                            if (cDatabase.pGetParValue("CFGArtImportDocAscii") == "1")
                                return cArtsoft.pDocASCII(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos,
                                    cDatabase.ERP_OdbcDatabase, cDatabase.drCurrentSalesman, ref sMsg
                                    );
                            break;
                        case "4":
                            // Receipts pass the VAT payment table and the default currency from
                            // CFGMoedaDefault. They pass no lots or grids.
                            return cArtsoft.pRecibo(drRecordToWork, dtLinhas, dtPagamentos, dtPagsIVA,
                            cDatabase.ERP_OdbcDatabase, cDatabase.pGetParValue("CFGMoedaDefault"), cDatabase.drCurrentSalesman,
                                ref sMsg);

                        default:
                            return cArtsoft.pDocInsertDocum(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos,
                               cDatabase.ERP_OdbcDatabase, cDatabase.drCurrentSalesman, sPath, ref iErrorCode, ref sMsg);
                    }
                    // Reached only through the category "2" break. Orders not sent as ASCII
                    // therefore go through pDocInsertDocum, the same as the default categories.
                    return cArtsoft.pDocInsertDocum(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos,
                           cDatabase.ERP_OdbcDatabase, cDatabase.drCurrentSalesman, sPath, ref iErrorCode, ref sMsg);

                case "2":  //ERTIC@DATA

                    // Only CFGVersion_Number "3" has handlers here, and other versions return
                    // true. Within version "3", a category outside "1" to "6" breaks out of both
                    // switches and ends at the final return true.
                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "3":  //ERTIC@DATA V19.x
                            //Integração do documento
                            switch (drDocType["DOCCateg"].ToString())
                            {
                                case "1":
                                    return cEticadata19.pDocStock(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);
                                case "2":
                                    return cEticadata19.pDocEncomenda(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);
                                case "3":
                                    // Sales and purchases ("3" and "6") also carry dtPagamentos.
                                    // Stock documents, orders and supplier orders are sent without
                                    // payments.
                                    return cEticadata19.pDocVenda(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);
                                case "4":
                                    return cEticadata19.pRecibo(drRecordToWork, dtLinhas, dtPagamentos, dtPagsIVA, cDatabase.drCurrentSalesman, cDatabase.pGetParValue("CFGMoedaDefault"), sMSSProductVersion, ref sMsg);
                                case "5":
                                    return cEticadata19.pDocEncomendaFornecedor(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);
                                case "6":
                                    return cEticadata19.pDocCompra(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);
                            }
                            break;
                        default:
                            return true;
                    }
                    break;
                case "4"://SAGE BUSINESS
                    // Version "2" uses cSAGEBusiness and version "3" uses cSage100c. In both,
                    // category "4" goes to pRecibo and every other category goes to pDocumento,
                    // with the category string passed along as an argument.
                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "2": //SAGE BUSINESS 1.x
                            if (drDocType["DOCCateg"].ToString() != "4")
                                return cSAGEBusiness.pDocumento(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos,
                                    dtTipoDocBanNxt, cDatabase.drCurrentSalesman, drDocType["DOCCateg"].ToString(), ref sMsg);

                            else
                                return cSAGEBusiness.pRecibo(drRecordToWork, dtLinhas, dtPagamentos, dtPagsIVA, dtTipoDocBanNxt,
                                    cDatabase.drCurrentSalesman, cDatabase.pGetParValue("CFGMoedaDefault"), ref sMsg);
                        case "3": //SAGE 100C
                            if (drDocType["DOCCateg"].ToString() != "4")
                                return cSage100c.pDocumento(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos,
                                    dtTipoDocBanNxt, cDatabase.drCurrentSalesman, drDocType["DOCCateg"].ToString(), ref sMsg);

                            else
                                return cSage100c.pRecibo(drRecordToWork, dtLinhas, dtPagamentos, dtPagsIVA, dtTipoDocBanNxt,
                                    cDatabase.drCurrentSalesman, cDatabase.pGetParValue("CFGMoedaDefault"), ref sMsg);
                        default:
                            return true;
                    }
                // Code "7" accepts every document without sending anything to the ERP.
                case "7"://ALPHA IT
                    return true;

                case "9": //PRIMAVERA 

                    //Integração do documento
                    switch (drDocType["DOCCateg"].ToString())
                    {
                        case "1"://STOCK
                            if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                                return MSSPrimavera9.cPrimavera.pDocStock(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, cDatabase.drCurrentSalesman,
                                    cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                            else
                                return MSSPrimavera10.cPrimavera.pDocStock(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, cDatabase.drCurrentSalesman,
                                    cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                        // Orders and sales share pDocVendas, just as supplier orders and purchases
                        // share pDocCompras. The category itself is not an argument, so the
                        // handler gets only the row and its tables.
                        case "2"://ENCOMENDA
                        case "3"://VENDA
                            if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                                return MSSPrimavera9.cPrimavera.pDocVendas(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos,
                                    cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                            else
                                return MSSPrimavera10.cPrimavera.pDocVendas(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos,
                                    cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                        case "4"://RECIBO
                            if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                                return MSSPrimavera9.cPrimavera.pRecibo(drRecordToWork, dtLinhas, dtPagamentos,
                                    cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                            else
                                return MSSPrimavera10.cPrimavera.pRecibo(drRecordToWork, dtLinhas, dtPagamentos,
                                    cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                        case "5"://ENCOMENDA FORNECEDOR
                        case "6"://COMPRA
                            if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                                return MSSPrimavera9.cPrimavera.pDocCompras(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos,
                                    cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                            else
                                return MSSPrimavera10.cPrimavera.pDocCompras(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos,
                                    cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                        default:
                            return true;
                    }
                case "11":
                    // Code "11" picks the command builder by the name of the table that
                    // drRecordToWork belongs to, not by DOCCateg. Rows from DCC are built as
                    // documents and rows from RCC as receipts. Any other table leaves the command
                    // empty.
                    if (drRecordToWork.Table.TableName == "DCC")
                        sCmdText = cSageX3.pDocumento(drRecordToWork, dtLinhas, dtLotes, dtGrelhas, dtPagamentos,
                            cDatabase.drCurrentSalesman, ref sMsg);
                    else if (drRecordToWork.Table.TableName == "RCC")
                        sCmdText = cSageX3.pRecibo(drRecordToWork, dtLinhas, dtPagamentos, dtPagsIVA,
                            cDatabase.drCurrentSalesman, ref sMsg);
                    else
                        sCmdText = "";
                    // An empty command, from an unknown table or from a builder that produced
                    // nothing, returns false before any transaction opens, so there is nothing to
                    // roll back.
                    if (sCmdText == "") return false;
                    // Pieces are numbered from 1. With pieces A and B, i = 1 runs A and i = 2 runs
                    // B. The loop stops once the piece at i comes back empty, so an empty piece
                    // between two others also ends the loop there.
                    i = 1;
                    sStatement = cStrings.sysExtractString(sCmdText, i, cStrings.sMSSSEP);
                    // If the transaction cannot start, sMsg receives the reason and no statement
                    // runs.
                    if (!cDatabase.ERP_BeginTransaction(out sMsg)) return false;
                    while (sStatement != "")
                    {
                        // All pieces share one transaction. A failure at piece 3, for example,
                        // also undoes pieces 1 and 2 before false is returned with the message
                        // left in sMsg.
                        if (!cDatabase.ERP_RunQryNoResult(sStatement, ref sMsg))
                        {
                            cDatabase.ERP_RollBackTransaction();
                            return false;
                        }
                        i++;
                        sStatement = cStrings.sysExtractString(sCmdText, i, cStrings.sMSSSEP);
                    }
                    // A failed commit is followed by a rollback, so the connection is not left
                    // inside an open transaction when false is returned.
                    if (!cDatabase.ERP_CommitTransaction(out sMsg))
                    {
                        cDatabase.ERP_RollBackTransaction();
                        return false;
                    }
                    return true;
                case "12":
                    // Code "12" uses cSageRetail. Its pDocumento takes payments before lots,
                    // unlike most handlers here. Its receipt handler takes the currency from
                    // CFGS50CCoin rather than CFGMoedaDefault.
                    switch (drDocType["DOCCateg"].ToString())
                    {
                        case "1"://STOCK
                            // Stock documents pass lots but no grids or payments.
                            return cSageRetail.pDocStock(drRecordToWork, dtLinhas, dtLotes, cDatabase.drCurrentSalesman, ref sMsg);
                        case "2"://ENCOMENDA
                        case "3"://VENDA
                            return cSageRetail.pDocumento(drRecordToWork, dtLinhas, dtPagamentos, dtLotes,
                                cDatabase.drCurrentSalesman, ref sMsg);
                        case "4"://RECIBO
                            return cSageRetail.pRecibo(drRecordToWork, dtLinhas, dtPagamentos, dtPagsIVA, dtTipoDocBanNxt,
                                cDatabase.drCurrentSalesman, cDatabase.pGetParValue("CFGS50CCoin"), ref sMsg);
                        default:
                            return true;
                    }
                case "14":
                    switch (drDocType["DOCCateg"].ToString())
                    {
                        case "1":
                            return cSage50c.pDocStock(drRecordToWork, dtLinhas, dtLotes, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);
                        case "2":
                        case "3":
                            // DEC and DED are taken from TRFDataSet only when a table of that name
                            // exists. Otherwise pDocumento receives null for that argument.
                            DataTable DEC = null;
                            DataTable DED = null;
                            if (TRFDataSet.Tables.IndexOf("DEC") >= 0)
                                DEC = TRFDataSet.Tables["DEC"];
                            if (TRFDataSet.Tables.IndexOf("DED") >= 0)
                                DED = TRFDataSet.Tables["DED"];
                            return cSage50c.pDocumento(drRecordToWork, dtLinhas, dtPagamentos, dtLotes, cDatabase.drCurrentSalesman, DEC, DED, sMSSProductVersion, ref sMsg);
                        case "4":
                            // Like code "12", receipts here read the currency from CFGS50CCoin and
                            // pass dtTipoDocBanNxt.
                            return cSage50c.pRecibo(drRecordToWork, dtLinhas, dtPagamentos, dtPagsIVA, dtTipoDocBanNxt,
                                cDatabase.drCurrentSalesman, cDatabase.pGetParValue("CFGS50CCoin"), sMSSProductVersion, ref sMsg);
                        default:
                            return true;
                    }
                case "15":
                    // Code "15" sends stock documents, orders and sales to the same cXD.pDocumento
                    // without a category argument. Receipts go to pRecibo without the VAT payment
                    // table.
                    switch (drDocType["DOCCateg"].ToString())
                    {
                        case "1":
                        case "2":
                        case "3":
                            return cXD.pDocumento(drRecordToWork, dtLinhas, dtLotes, dtPagamentos, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);
                        case "4":
                            return cXD.pRecibo(drRecordToWork, dtLinhas, dtPagamentos, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);
                        default:
                            return true;
                    }
                case "13"://SENDYS
                    // Code "13" has no handler for stock documents, supplier orders or purchases.
                    // Categories "1", "5" and "6" fall to the default and report success.
                    switch (drDocType["DOCCateg"].ToString())
                    {
                        case "2":
                            return cSendys.pDocEncomendas(drRecordToWork, dtLinhas, dtLotes, dtGrelhas,
                                cDatabase.drCurrentSalesman, ref sMsg);
                        case "4":
                            return cSendys.pRecibo(drRecordToWork, dtLinhas, dtPagamentos,
                                cDatabase.drCurrentSalesman, ref sMsg);
                        case "3":
                            return cSendys.pDocVendas(drRecordToWork, dtLinhas, dtLotes, dtGrelhas,
                                cDatabase.drCurrentSalesman, ref sMsg);
                        default:
                            return true;
                    }
                default:
                    return true;
            }
            // Reached only when an inner switch breaks out, for example an unknown category under
            // code "2" version "3".
            return true;
        }

        /// <summary>
        /// Integra as visitas ao ERP
        /// </summary>
        /// <param name="dtItem">Visitas para integrar</param>
        /// <param name="sTableId">Tabela de markup</param>
        /// <param name="sMsg">Mensagem de erro</param>
        /// <returns>Retorna true ou false</returns>
        private bool pToPCERP_IntegraVisita(DataRow dtItem, string sTableId, out string sMsg)
        {
            // Set first because sMsg is an out parameter. The queries and handlers below may
            // overwrite it.
            sMsg = "";
            string sCmdText = "";
            DataTable dtMotivos = null;
            DataTable dtMVD = null;
            string sStatement;
            int i;
            // Only codes "9" and "11" send visits. Every other ERP code returns true without doing
            // anything.
            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "1":  //ARTSOFT
                    return true;

                case "2":  //ERTIC@DATA
                    return true;

                case "9":// PRIMAVERA
                    // Setting CFGNaoIntegraVisitas to "1" turns visit export off for this ERP
                    // code. Any other value, empty included, leaves it on.
                    if (cDatabase.pGetParValue("CFGNaoIntegraVisitas") != "1")
                    {
                        // dtMotivos holds the reason rows whose MTVCOD matches the visit's RTVTPV,
                        // limited to terminal 0 or the current sync terminal. Single quotes in
                        // RTVTPV are doubled so the value stays inside the SQL literal.
                        dtMotivos = cDatabase.BO_RunQryWithResult("SELECT * FROM MSMTV WHERE MTVCOD = '" + dtItem["RTVTPV"].ToString().Replace("'", "''") + "' AND MTVTER IN(0," + cDatabase.iSyncTerminal + ")", out sMsg);
                        // dtMVD loads every MVD row for terminal 0 or the current sync terminal,
                        // sorted by MVDCOD and then MVDLIN. Both tables are passed to the visit
                        // handler as they come back.
                        dtMVD = cDatabase.BO_RunQryWithResult("SELECT * FROM MSMVD WHERE MVDTER IN (0," + cDatabase.iSyncTerminal + ") ORDER BY MVDCOD, MVDLIN", out sMsg);

                        // Version "2" selects MSSPrimavera9. Every other value selects
                        // MSSPrimavera10 with the same arguments.
                        if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                        {
                            DataTable VIS = null;
                            // VIS is taken from TRFDataSet only when that table exists. Otherwise
                            // null is passed to the handler.
                            if (TRFDataSet.Tables.IndexOf("VIS") >= 0)
                                VIS = TRFDataSet.Tables["VIS"];
                            return MSSPrimavera9.cPrimavera.pVisitas(dtItem, VIS, cDatabase.drCurrentSalesman, dtMVD, dtMotivos, cDatabase.iSyncTerminal, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                        }
                        else
                        {
                            DataTable VIS = null;
                            if (TRFDataSet.Tables.IndexOf("VIS") >= 0)
                                VIS = TRFDataSet.Tables["VIS"];
                            return MSSPrimavera10.cPrimavera.pVisitas(dtItem, VIS, cDatabase.drCurrentSalesman, dtMVD, dtMotivos, cDatabase.iSyncTerminal, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                        }
                    }
                    else
                    {
                        return true;
                    }


                case "11":// SAGE X3
                    // Code "11" has its own switch-off parameter. Visits are skipped, with true
                    // returned, only when CFGNaoIntegraVisitasX3 is "1".
                    if (cDatabase.pGetParValue("CFGNaoIntegraVisitasX3") != "1")
                    {
                        // sTableId chooses the builder: "VIS" uses pMSVisitas and any other value
                        // uses pMSRELVisitas. Both take only the item row and the current
                        // salesman.
                        if (sTableId == "VIS")
                            sCmdText = cSageX3.pMSVisitas(dtItem, cDatabase.drCurrentSalesman, ref sMsg);
                        else sCmdText = cSageX3.pMSRELVisitas(dtItem, cDatabase.drCurrentSalesman, ref sMsg);

                        // The command runs like the code "11" document path. An empty command
                        // fails at once, pieces run in order in one transaction, and any failed
                        // statement or commit rolls back and returns false.
                        if (sCmdText == "") return false;
                        i = 1;
                        sStatement = cStrings.sysExtractString(sCmdText, i, cStrings.sMSSSEP);
                        if (!cDatabase.ERP_BeginTransaction(out sMsg)) return false;
                        while (sStatement != "")
                        {
                            if (!cDatabase.ERP_RunQryNoResult(sStatement, ref sMsg))
                            {
                                cDatabase.ERP_RollBackTransaction();
                                return false;
                            }
                            i++;
                            sStatement = cStrings.sysExtractString(sCmdText, i, cStrings.sMSSSEP);
                        }
                        if (!cDatabase.ERP_CommitTransaction(out sMsg))
                        {
                            cDatabase.ERP_RollBackTransaction();
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        return true;
                    }

                case "4":  //SAGE BUSINESS
                    return true;



                case "5":
                    return true;

                case "7":  //ALPHA IT
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Integra as agenda ao ERP
        /// </summary>
        /// <param name="dtItem">Agenda para integrar</param>
        /// <param name="sMsg">Mensagem de erro</param>
        /// <returns>Retorna true ou false</returns>
        private bool pToPCERP_IntegraAgenda(DataRow dtItem, out string sMsg)
        {
            // Set first because sMsg is an out parameter. Only the code "9" and code "11" handlers
            // can change it.
            sMsg = "";
            string sCmdText = "";
            string sStatement;
            int i;
            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "1":  //ARTSOFT
                    return true;

                case "2":  //ERTIC@DATA
                    return true;

                case "9": //PRIMAVERA
                    // Version "1" never exports agenda entries. Version "2" uses MSSPrimavera9 and
                    // any other value uses MSSPrimavera10. For those two, CFGNaoIntegraAgenda set
                    // to "1" skips export and still returns true.
                    if (cDatabase.pGetParValue("CFGVersion_Number") == "1")
                        //aqui não existe hipotese...
                        return true;

                    else if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                    {
                        if (cDatabase.pGetParValue("CFGNaoIntegraAgenda") != "1")
                            return MSSPrimavera9.cPrimavera.pAgenda(dtItem, cDatabase.drCurrentSalesman,
                                cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                        else
                        //o parametro diz para não exportar, logo retorna true
                            return true;
                    }
                    else
                    {
                        if (cDatabase.pGetParValue("CFGNaoIntegraAgenda") != "1")
                            return MSSPrimavera10.cPrimavera.pAgenda(dtItem, cDatabase.drCurrentSalesman,
                                cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                        else
                        //o parametro diz para não exportar, logo retorna true
                            return true;
                    }

                case "11":// SAGE X3
                    // Agenda export for code "11" is skipped, with true returned, only when
                    // CFGNaoIntegraAgendaX3 is "1".
                    if (cDatabase.pGetParValue("CFGNaoIntegraAgendaX3") != "1")
                    {
                        // pMSAgenda builds the command from the agenda row and the current
                        // salesman. It then runs through the same transaction loop as the other
                        // code "11" branches: it stops at the first empty piece and rolls back on
                        // any failed statement or commit.
                        sCmdText = cSageX3.pMSAgenda(dtItem, cDatabase.drCurrentSalesman, ref sMsg);
                        if (sCmdText == "") return false;
                        i = 1;
                        sStatement = cStrings.sysExtractString(sCmdText, i, cStrings.sMSSSEP);
                        if (!cDatabase.ERP_BeginTransaction(out sMsg)) return false;
                        while (sStatement != "")
                        {
                            if (!cDatabase.ERP_RunQryNoResult(sStatement, ref sMsg))
                            {
                                cDatabase.ERP_RollBackTransaction();
                                return false;
                            }
                            i++;
                            sStatement = cStrings.sysExtractString(sCmdText, i, cStrings.sMSSSEP);
                        }
                        if (!cDatabase.ERP_CommitTransaction(out sMsg))
                        {
                            cDatabase.ERP_RollBackTransaction();
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        return true;
                    }

                case "4":  //SAGE BUSINESS
                    return true;

                case "5":
                    return true;


                case "7":  //ALPHA IT
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Integra os serviços ao ERP
        /// </summary>
        /// <param name="dtItem">Serviço para integrar</param>
        /// <param name="dtEquiServicos">Equipamentos do serviço</param>
        /// <param name="dtIntervencoes">Intervenções do serviço</param>
        /// <param name="sMsg">Mensagem de erro</param>
        /// <returns>Retorna true ou false</returns>
        private bool pToPCERP_IntegraServicos(DataRow dtItem,
            DataRow[] dtEquiServicos,
            DataRow[] dtIntervencoes,
            DataTable dtMatInter,
            DataTable dtLotMateriais, out string sMsg)
        {
            // Set first because sMsg is an out parameter. Each handler below receives it by ref.
            sMsg = "";

            // Equipment rows, interventions, intervention materials and material lots go together
            // in a single handler call for each service.
            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "1": //ARTSOFT
                    return true;

                case "2": //ERTIC@DATA
                    // Code "2" sends services only for CFGVersion_Number "3". Every other version
                    // returns true.
                    if (cDatabase.pGetParValue("CFGVersion_Number") == "3")
                    {
                        if (cDatabase.pGetParValue("CFGERPCode") != "2")
                            return cEticadata19.pServicos(dtItem, dtEquiServicos, dtIntervencoes, dtMatInter, dtLotMateriais, cDatabase.drCurrentSalesman, cDatabase.Drv_Database,
                                                    sMSSProductVersion, cDatabase.iSyncTerminal, ref sMsg);
                        else
                            return cEticadata19.pServicosOficinas(dtItem, dtEquiServicos, dtIntervencoes, dtMatInter, dtLotMateriais, cDatabase.drCurrentSalesman, cDatabase.Drv_Database,
                                        sMSSProductVersion, cDatabase.iSyncTerminal, ref sMsg);
                    }
                    else
                    {
                        return true;
                    }

                case "9":// PRIMAVERA
                    bool bValor;
                    // Version "1" returns true before CFGNaoIntegraServicos is read. Otherwise
                    // bValor is true when that parameter is "1", and export is then skipped with a
                    // true result.
                    if (cDatabase.pGetParValue("CFGVersion_Number") == "1")
                        return true;
                    else
                        bValor = cDatabase.pGetParValue("CFGNaoIntegraServicos") == "1";

                    if (!bValor)
                    {
                        // Version "2" selects MSSPrimavera9 and any other version selects
                        // MSSPrimavera10, with the same arguments, including the sync terminal.
                        if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                            return MSSPrimavera9.cPrimavera.pServicos(dtItem, dtEquiServicos, dtIntervencoes, dtMatInter, dtLotMateriais, cDatabase.drCurrentSalesman, cDatabase.Drv_Database,
                                        sMSSProductVersion, cDatabase.iSyncTerminal, ref sMsg);
                        else
                            return MSSPrimavera10.cPrimavera.pServicos(dtItem, dtEquiServicos, dtIntervencoes, dtMatInter, dtLotMateriais, cDatabase.drCurrentSalesman, cDatabase.Drv_Database,
                                        sMSSProductVersion, cDatabase.iSyncTerminal, ref sMsg);
                    }
                    else
                    {
                        return true;
                    }

                case "4":  //SAGE BUSINESS
                    // The parameter name contains the character ç, and the key is compared as
                    // written, accents included. Only versions other than "1" and "2" reach
                    // cSage100c.pServicos, and that call gets no database handle, unlike the other
                    // service handlers.
                    if (cDatabase.pGetParValue("CFGNaoIntegraServiçosNXT") != "1")
                    {
                        switch (cDatabase.pGetParValue("CFGVersion_Number"))
                        {
                            case "1":
                                return true;
                            case "2":
                                //no caso da versão Sage50C não se exportam para ERP por requerimento do cliente é interoperabilidade
                                return true;
                            // The default also covers an empty or missing version value, which
                            // therefore goes to cSage100c rather than returning true.
                            default:
                                return cSage100c.pServicos(dtItem, dtEquiServicos, dtIntervencoes, dtMatInter, dtLotMateriais, cDatabase.drCurrentSalesman,
                                        sMSSProductVersion, cDatabase.iSyncTerminal, ref sMsg);
                        }
                    }
                    else
                    {
                        return true;
                    }

                case "5":
                    return true;


                case "7":  //ALPHA IT
                    return true;
                default:
                    return true;

            }
        }

    }
}
