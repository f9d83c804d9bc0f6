/*
 * Applies a transfer data set received from a terminal to the back-office database inside one
 * transaction. It first updates one MSUSM user row from USM and replaces MSTEM parameters from
 * TEM. It then inserts every row of every other table through INSERT templates built from the
 * field definitions. When TEMDEST is "E", each document row is also written a second time as a
 * renumbered document of type TPDDEST: once into the back-office tables and once into an export
 * database file, which has its own transaction, in the destination terminal's ToPC folder. The
 * document counters in MSTPD are written after each row and read again for the next header, so
 * numbering depends on the rows being processed in order within the open transaction. Push and
 * email notifications go out only after the back-office commit; an exception rolls back both
 * stores, deletes the export file and sets the error markers instead of rethrowing.
 */
namespace ToPC
{
    using MSSDatabase;
    using MSSDefinitions;
    using MSSDriver;
    using MSSDUtils;
    using System;
    using System.Data;
    using System.IO;

    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Returns nothing and does not rethrow, so callers see the outcome only through the log
        /// entries under sLogStamp, cDatabase.iErrorCode and iErroLogs. It reads TRFDataSet, which
        /// must already be loaded, and the routing fields TEMDEST, TPDDEST, TPDMYM, TEMDFT and
        /// iTerminalDestino, which must be set before the call.
        /// </summary>
        private void SyncTransferToPc(string sBackupFileName)
        {
            // Log order passed to every pAddLog call. It is 0 for the opening message and is
            // replaced by cDatabase.iLogOrder when each document table starts, so all rows of one
            // table share the value captured at that point.
            int logOrder = 0;
            // Filled by Construct_INSERT_SQL for each table. The first keyFieldCount columns of a
            // row form its log line, e.g. a count of 2 logs "A : x - B : y".
            int keyFieldCount = 0;
            // The line count a DCC header declares in its DCCACL value. It is compared with the
            // DCL rows actually present, so a header whose lines did not all arrive is refused.
            int terminalLineCount = 0;
            // Shared error channel. The database and log helpers report failures by filling this
            // string instead of throwing, so almost every call is followed by a non-empty check
            // that turns the text into an exception for the outer catch.
            string sErrMsg = "";
            string sql = "";
            // INSERT template for the export database. It is built only in mode "E" and, like the
            // other templates, has a {0} slot for the value list.
            string reportingSql = "";
            // The back-office INSERT template reused for the second, rewritten copy of each
            // document row in mode "E".
            string boReportingSql = "";
            string logFields = "";
            // Comma-separated literal lists that string.Format places into the {0} slot of the
            // matching template. values holds the row as received; the two reporting lists hold
            // the rewritten document.
            string values = "";
            string boReportingValues = "";
            string reportingValues = "";
            // Keeps the insert error text, because the logging calls that follow overwrite sErrMsg
            // through their ref parameter before the exception is thrown.
            string failedErrMsg = "";
            bool queryOk;
            // The notification switches are set while DCC headers are processed in mode "E" and
            // are acted on only after the commit. They are not reset per row, so the last header
            // that touches them decides.
            bool bSendEmail = false;
            bool bSendPush = false;
            // True when the MSTEM parameter SMTP_SEND_SALESMAN converts to 1. It changes only how
            // DCCMIN is written into the rewritten back-office copy.
            bool bSmtpSalesman = false;
            DataColumn column = null;
            try
            {
                // During a retry every informational pAddLog call in this method is skipped; only
                // the error entries at the failure points are still written.
                if (!bIsRetryingToPC)
                {
                    cDriver.pAddLog(cDatabase.iSyncTerminal, this.sLogStamp, string.Format(GetResourceString("InfMsg_ToPCMYMSS"), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()), "", "", cDatabase.LogStatus.SUCCESS, 0, cDatabase.iLogType, ref sErrMsg, "", "", "", 0, 0);
                    // A failed write of the opening log entry does not abort the transfer. It sets
                    // CFGStopOnError to "1" and records the message, the same handling the catch
                    // block uses for a failed log write.
                    if (sErrMsg != "")
                    {
                        cDatabase.pSetParValue("CFGStopOnError", "1");
                        cDatabase.pWriteException(sErrMsg);
                    }
                }
                // All back-office writes below share this one transaction. It is committed near
                // the end, after the export database is closed and the source file is deleted, and
                // the catch rolls it back.
                if (!cDatabase.BO_BeginTransaction(ref sErrMsg))
                {
                    throw new Exception(sErrMsg);
                }
                // Routing state for the rewritten document. It is filled for each DCC header in
                // modes "E" and "V", read while the reporting lists of that header and the
                // following DCL lines are built, and read once more by the notifications after the
                // loop.
                string exercise = "";
                string destSeries = "";
                string destDocType = "";
                string destSourceWarehouse = "";
                string destTargetWarehouse = "";
                string vendorWarehouseAsTarget = "";
                // Counter for the rewritten document number. It is loaded from TPDULN, incremented
                // once per DCC header, possibly pushed past numbers already used in MSDCC, and
                // written back to MSTPD after each row.
                int destDocNumber = 0;
                // First number configured for the destination series. When the counter reaches
                // exactly this value, the series must not already contain a lower number.
                int firstSeriesNumber = 0;
                string sourceExercise = "";
                string sourceSeries = "";
                int sourceDocNumber = 0;
                string sourceDocType = "";
                string vendorUserAcl = "";
                string docStatusIntegra = "";
                string vendorCode = "";

                // The salesman flag matters only for DCCMIN, so the setting is read only when a
                // DCC table is present. A missing MSTEM row leaves the flag false.
                if (TRFDataSet.Tables.IndexOf("DCC") >= 0)
                {
                    DataTable salesmanMail = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = 'SMTP_SEND_SALESMAN'", out sErrMsg);
                    if (sErrMsg != "")
                    {
                        throw new Exception(sErrMsg);
                    }
                    if (salesmanMail != null && salesmanMail.Rows.Count > 0)
                    {
                        // Only a value that converts to 1 enables the flag; anything else,
                        // including an empty value, leaves it false.
                        bSmtpSalesman = cConversions.sysStringToInt(salesmanMail.Rows[0][0].ToString()) == 1;
                    }
                }

                #region USM
                // USM carries a single user: only Rows[0] is applied. An empty table makes the
                // indexer throw, and the outer catch turns that into a full rollback.
                if (TRFDataSet.Tables.IndexOf("USM") >= 0)
                {
                    DataTable tablePtr = TRFDataSet.Tables["USM"];
                    if (!bIsRetryingToPC)
                    {
                        // CFGIdioma must parse as an integer because it is passed to
                        // pGetTableDesc. A non-numeric value throws here and aborts the whole
                        // transfer, the same as in the TEM and document sections.
                        cDriver.pAddLog(cDatabase.iSyncTerminal, this.sLogStamp, string.Format(GetResourceString("InfMsg_ToPCBDSTDTableDesc"), tablePtr.TableName, cDefinitions.pGetTableDesc(tablePtr.TableName, int.Parse(cDatabase.pGetParValue("CFGIdioma")))), "", "", cDatabase.LogStatus.SUCCESS, logOrder, cDatabase.iLogType, ref sErrMsg, "", "", "", 0, 0);
                        if (sErrMsg != "")
                        {
                            throw new Exception(sErrMsg);
                        }
                    }
                    // Columns are read by position: 2 to 8 and 13 become the MSUSM values and
                    // column 0 is the USMUSR key, so the USM layout must keep this order. Columns
                    // 1 and 9 to 12 are not read.
                    sql = "UPDATE MSUSM SET USMPWD = " + cStrings.sysQuotedStr(tablePtr.Rows[0][2].ToString()) + ", USMSLT = " + cStrings.sysQuotedStr(tablePtr.Rows[0][3].ToString()) + ", USMPTM = " + cStrings.sysQuotedStr(tablePtr.Rows[0][4].ToString());
                    sql = sql + ", USMPWE = " + cStrings.sysQuotedStr(tablePtr.Rows[0][5].ToString()) + ", USMPUB = " + cStrings.sysQuotedStr(tablePtr.Rows[0][6].ToString()) + ", USMPRI = " + cStrings.sysQuotedStr(tablePtr.Rows[0][7].ToString());
                    sql = sql + ", USMSTP = " + cStrings.sysQuotedStr(tablePtr.Rows[0][8].ToString()) + ", USMPWT = " + cStrings.sysQuotedStr(tablePtr.Rows[0][13].ToString()) + " WHERE USMUSR = " + cStrings.sysQuotedStr(tablePtr.Rows[0][0].ToString());
                    cDatabase.BO_RunQryNoResult(sql, out sErrMsg);
                    if (sErrMsg != "")
                    {
                        throw new Exception(sErrMsg);
                    }
                }
                #endregion
                #region TEM
                // TEM rows are applied before any document table, so parameters arriving in the
                // same transfer are already in MSTEM when the document section queries MSTEM.
                if (TRFDataSet.Tables.IndexOf("TEM") >= 0)
                {
                    DataTable data = TRFDataSet.Tables["TEM"];
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, this.sLogStamp, string.Format(GetResourceString("InfMsg_ToPCBDSTDTableDesc"), data.TableName, cDefinitions.pGetTableDesc(data.TableName, int.Parse(cDatabase.pGetParValue("CFGIdioma")))), "", "", cDatabase.LogStatus.SUCCESS, logOrder, cDatabase.iLogType, ref sErrMsg, "", "", "", 0, 0);
                        if (sErrMsg != "")
                        {
                            throw new Exception(sErrMsg);
                        }
                    }
                    // Delete-then-insert on the TEMPAR and TEMUSM pair acts as an upsert, so a
                    // received parameter replaces the stored one. If the table holds the same pair
                    // twice, the later row wins.
                    foreach (DataRow row in data.Rows)
                    {
                        sql = "DELETE FROM MSTEM WHERE TEMPAR = " + cStrings.sysQuotedStr(row[1].ToString()) + " AND TEMUSM = " + cStrings.sysQuotedStr(row[0].ToString());
                        cDatabase.BO_RunQryNoResult(sql, out sErrMsg);
                        if (sErrMsg != "")
                        {
                            throw new Exception(sErrMsg);
                        }
                        sql = "INSERT INTO MSTEM(TEMUSM,TEMPAR,TEMVAL,TEMACL,TEMST3) VALUES(" + cStrings.sysQuotedStr(row[0].ToString()) + "," + cStrings.sysQuotedStr(row[1].ToString()) + "," + cStrings.sysQuotedStr(row[2].ToString()) + "," + cStrings.sysQuotedStr(row[3].ToString()) + "," + cStrings.sysQuotedStr(row[4].ToString()) + ")";
                        cDatabase.BO_RunQryNoResult(sql, out sErrMsg);
                        if (sErrMsg != "")
                        {
                            throw new Exception(sErrMsg);
                        }
                    }
                }
                #endregion

                #region Loop documents
                // Every table except USM and TEM is treated as document data. The order of
                // TRFDataSet.Tables matters, because DCL rows take the destDocNumber left by the
                // DCC headers processed before them.
                foreach (DataTable tablePtr in TRFDataSet.Tables)
                {
                    if (tablePtr.TableName.ToUpper() != "USM" && tablePtr.TableName.ToUpper() != "TEM")
                    {
                        // Field definitions for this table, sorted by FDIdx. The row loop pairs
                        // definition i with column i of the received table purely by position, so
                        // both must follow the same column order.
                        DataView dataView = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = " + cStrings.sysQuotedStr(tablePtr.TableName), "FDIdx", DataViewRowState.CurrentRows);
                        if (!bIsRetryingToPC)
                        {
                            cDriver.pAddLog(cDatabase.iSyncTerminal, this.sLogStamp, string.Format(GetResourceString("InfMsg_ToPCBDSTDTableDesc"), tablePtr.TableName, cDefinitions.pGetTableDesc(tablePtr.TableName, int.Parse(cDatabase.pGetParValue("CFGIdioma")))), "", "", cDatabase.LogStatus.SUCCESS, logOrder, cDatabase.iLogType, ref sErrMsg, "", "", "", 0, 0);
                            if (sErrMsg != "")
                            {
                                throw new Exception(sErrMsg);
                            }
                        }
                        if (tablePtr.TableName.ToUpper() != "USM" && tablePtr.TableName.ToUpper() != "TEM")
                        {
                            //insert da tabela de documentos padrão (INSERT INTO MSDCC)
                            sql = cDefinitions.Construct_INSERT_SQL(dataView, tablePtr.TableName, out keyFieldCount, false, true, false, cDatabase.pGetParValue("CFGTableFieldPrefix"), "");
                            // Mode "E" needs two more templates: boReportingSql repeats the
                            // back-office statement for the rewritten copy, and reportingSql
                            // targets the export database. The export value list later ends one
                            // value shorter than the other two.
                            if (TEMDEST == "E")
                            {
                                //insert da tabela reporting (gera uma tabelas MSDCC e MSDCL no SQLite)
                                boReportingSql = sql;
                                reportingSql = cDefinitions.Construct_INSERT_SQL(dataView, tablePtr.TableName, ref keyFieldCount, true);
                            }
                            // Captured once per table, so all rows of the table log under the same
                            // order value even if iLogOrder changes while they are written.
                            logOrder = cDatabase.iLogOrder;
                            foreach (DataRow row in tablePtr.Rows)
                            {
                                // The counters and all three value lists restart for every row.
                                // Routing state such as destDocNumber, sourceDocNumber and the
                                // warehouses is deliberately carried over between rows.
                                terminalLineCount = 0;
                                int trfLineCount = 0;
                                logFields = "";
                                values = "";
                                boReportingValues = "";
                                reportingValues = "";
                                // Header-only work: find the vendor, resolve the destination
                                // terminal and user, load the TPDDEST counter, open the export
                                // file and check the declared line count.
                                if (tablePtr.TableName.ToUpper() == "DCC")
                                {
                                    // The vendor code is entry 38 of the DCCACL value, as returned
                                    // by sysExtractString with the sMSSSEPACL separator.
                                    vendorCode = cStrings.sysExtractString(row["DCCACL"].ToString(), 38, cStrings.sMSSSEPACL);
                                    DataTable dataUsers = cDatabase.BO_RunQryWithResult("SELECT USRUSR FROM MSUSR WHERE USRVND = " + cStrings.sysQuotedStr(vendorCode), out sErrMsg);
                                    if (sErrMsg != "")
                                    {
                                        throw new Exception(sErrMsg);
                                    }
                                    // Falls back to the VNDDFT parameter when the code is empty or
                                    // no MSUSR user carries it. For example, code "V7" with no
                                    // matching user becomes the VNDDFT value, and an empty result
                                    // aborts the transfer.
                                    if (!(vendorCode != "" && (dataUsers != null)) || dataUsers.Rows.Count == 0)
                                    {
                                        DataTable defaultVendor = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = 'VNDDFT'", out sErrMsg);
                                        if (sErrMsg != "")
                                        {
                                            throw new Exception(sErrMsg);
                                        }
                                        if (defaultVendor != null && defaultVendor.Rows.Count > 0)
                                        {
                                            vendorCode = defaultVendor.Rows[0][0].ToString();
                                        }
                                        if (vendorCode == "")
                                        {
                                            throw new Exception("Código de vendedor não pode ser vazio, verifique os dados do cliente e as configurações");
                                        }
                                    }
                                    // Both "E" and "V" route the document to a destination
                                    // terminal. Other TEMDEST values skip the routing and the
                                    // export file, and only the plain back-office insert happens
                                    // for the row.
                                    if (TEMDEST == "E" || TEMDEST == "V")
                                    {
                                        if (TEMDEST == "V")
                                        {
                                            // The destination terminal and user come from the most
                                            // recent MSLOG entry, the highest LOGSTP, of the first
                                            // MSUSR user linked to the vendor.
                                            DataTable dataTerminalByVendor = cDatabase.BO_RunQryWithResult("SELECT TOP 1 LOGTER, LOGUSR FROM MSLOG WHERE LOGUSR = (select TOP 1 USRUSR from MSUSR WHERE USRVND = " + cStrings.sysQuotedStr(vendorCode) + ") ORDER BY LOGSTP DESC", out sErrMsg);
                                            if (sErrMsg != "")
                                            {
                                                throw new Exception(sErrMsg);
                                            }
                                            if (dataTerminalByVendor != null && dataTerminalByVendor.Rows.Count > 0)
                                            {
                                                iTerminalDestino = cConversions.sysStringToInt(dataTerminalByVendor.Rows[0][0].ToString());
                                                sUserDestino = dataTerminalByVendor.Rows[0][1].ToString();
                                            }
                                            else
                                            {
                                                // When the vendor's user has no log entry, only the
                                                // user is taken, from the latest log of the TEMDFT
                                                // terminal; iTerminalDestino keeps whatever value it
                                                // already had.
                                                dataTerminalByVendor = cDatabase.BO_RunQryWithResult("SELECT TOP 1 LOGUSR FROM MSLOG WHERE LOGTER = " + cConversions.sysStringToInt(TEMDFT).ToString() + " ORDER BY LOGSTP DESC", out sErrMsg);
                                                if (dataTerminalByVendor != null && dataTerminalByVendor.Rows.Count > 0)
                                                {
                                                    sUserDestino = dataTerminalByVendor.Rows[0][0].ToString();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Mode "E" takes the first user of the vendor as the
                                            // user of the rewritten document. Its USRACL supplies
                                            // the vendor warehouse used later for DCCARO or
                                            // DCCARD.
                                            DataTable vendorUser = cDatabase.BO_RunQryWithResult("select TOP 1 USRUSR, USRACL from MSUSR WHERE USRVND = " + cStrings.sysQuotedStr(vendorCode), out sErrMsg);
                                            if (sErrMsg != "")
                                            {
                                                throw new Exception(sErrMsg);
                                            }
                                            if (vendorUser != null && vendorUser.Rows.Count > 0)
                                            {
                                                sUserDestino = vendorUser.Rows[0][0].ToString();
                                                vendorUserAcl = vendorUser.Rows[0][1].ToString();
                                            }
                                            // DOCSTSINTEGRA is the status that gets written into
                                            // entry 53 of the rewritten DCCACL. When it is set,
                                            // its DOCSTS_<status> row supplies the email switch
                                            // (entry 2) and the push switch (entry 3); each is
                                            // enabled only by 1.
                                            DataTable docStatusData = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = 'DOCSTSINTEGRA'", out sErrMsg);
                                            if (sErrMsg != "")
                                            {
                                                throw new Exception(sErrMsg);
                                            }
                                            if (docStatusData != null && docStatusData.Rows.Count > 0)
                                            {
                                                docStatusIntegra = docStatusData.Rows[0][0].ToString();
                                            }
                                            if (docStatusIntegra != "")
                                            {
                                                docStatusData = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = 'DOCSTS_" + docStatusIntegra + "'", out sErrMsg);
                                                if (sErrMsg != "")
                                                {
                                                    throw new Exception(sErrMsg);
                                                }
                                                if (docStatusData != null && docStatusData.Rows.Count > 0)
                                                {
                                                    bSendEmail = cConversions.sysStringToInt(cStrings.sysExtractString(docStatusData.Rows[0][0].ToString(), 2, cStrings.sMSSSEPACL)) == 1;
                                                    bSendPush = cConversions.sysStringToInt(cStrings.sysExtractString(docStatusData.Rows[0][0].ToString(), 3, cStrings.sMSSSEPACL)) == 1;
                                                }
                                            }
                                        }

                                        DataTable nextDocData = null;
                                        if (TEMDEST == "V")
                                        {
                                            // Mode "V" reads the TPDDEST counter row of the
                                            // destination terminal, and mode "E" reads the shared
                                            // row with TPDTER = -1. In mode "E" the TPDULN written
                                            // at the end of the previous row is visible here
                                            // inside the same transaction, so headers continue the
                                            // sequence.
                                            nextDocData = cDatabase.BO_RunQryWithResult("SELECT TPDULN, TPDSER, TPDPNS, TPDTIP, TPDARO, TPDARD, TPDEDV FROM MSTPD WHERE TPDCOD = '" + TPDDEST + "' AND TPDTER = " + iTerminalDestino.ToString(), out sErrMsg);
                                        }
                                        else
                                        {
                                            nextDocData = cDatabase.BO_RunQryWithResult("SELECT TPDULN, TPDSER, TPDPNS, TPDTIP, TPDARO, TPDARD, TPDEDV FROM MSTPD WHERE TPDCOD = '" + TPDDEST + "' AND TPDTER = -1", out sErrMsg);
                                        }
                                        if (sErrMsg != "")
                                        {
                                            throw new Exception("Ocorreu um erro ao verificar o numerador do documento " + TPDDEST + " necessário para a integração no ERP");
                                        }
                                        // The seven columns are taken in SELECT order into
                                        // destDocNumber, destSeries, firstSeriesNumber,
                                        // destDocType, destSourceWarehouse, destTargetWarehouse
                                        // and vendorWarehouseAsTarget.
                                        if (nextDocData != null)
                                        {
                                            destDocNumber = cConversions.sysStringToInt(nextDocData.Rows[0][0].ToString());
                                            destSeries = nextDocData.Rows[0][1].ToString();
                                            firstSeriesNumber = cConversions.sysStringToInt(nextDocData.Rows[0][2].ToString());
                                            destDocType = nextDocData.Rows[0][3].ToString();
                                            destSourceWarehouse = nextDocData.Rows[0][4].ToString();
                                            destTargetWarehouse = nextDocData.Rows[0][5].ToString();
                                            vendorWarehouseAsTarget = nextDocData.Rows[0][6].ToString();
                                        }
                                        // The current exercise replaces the received exercise in
                                        // the rewritten copy. An empty result stops the transfer,
                                        // because the document key would be incomplete.
                                        exercise = pGetEXR(out sErrMsg);
                                        if (sErrMsg != "")
                                        {
                                            throw new Exception(sErrMsg);
                                        }
                                        if (exercise == "")
                                        {
                                            throw new Exception("Foi impossível calcular o exercício atual!");
                                        }
                                        // For example, terminal 6 gives
                                        // SyncroPath\TR0006\ToPC\TRF_B_A_<date>_<time>.sdf, since
                                        // D4 pads the number to four digits. The name is rebuilt
                                        // for every DCC header.
                                        sFileToPCByMYMSS = cDatabase.SyncroPath + @"\TR" + iTerminalDestino.ToString("D4") + @"\ToPC\TRF_B_A_" + cConversions.sysDateToMSSDate(DateTime.Now) + "_" + cConversions.sysTimeToMSSTime(DateTime.Now, false, true) + ".sdf";
                                        // If a file with this name already exists, it is opened as
                                        // it is instead of being replaced by a fresh copy of the
                                        // template.
                                        if (!System.IO.File.Exists(sFileToPCByMYMSS))
                                        {
                                            try
                                            {
                                                // A new export file starts as a copy of EmptyDB.sdf
                                                // from the executable's folder. A failed copy is
                                                // written to the exception log and pEndProcess(999)
                                                // is called instead of throwing.
                                                File.Copy(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\EmptyDB.sdf", sFileToPCByMYMSS, false);
                                            }
                                            catch (Exception ex)
                                            {
                                                cDatabase.pWriteException("error copy: " + ex.Message);
                                                pEndProcess(999);
                                            }
                                        }
                                        // The flag is set before Trf_Connect is called. The export
                                        // database then gets its own transaction, committed after
                                        // the loop only in mode "E" and rolled back by the catch
                                        // in mode "E".
                                        cDatabase.bToPCMyMSS = true; //only MyMSS format
                                        cDatabase.Trf_Connect(sFileToPCByMYMSS, GetResourceString("ErrMsg_ConnectTrfDB"), false, true);
                                        cDatabase.TrfToPCMyMSS_Database.BeginTransaction();
                                    }
                                    // While iTerminalDestino still equals -99, it is taken from
                                    // the vendor's most recent MSLOG entry. If no entry exists,
                                    // the value is set from TEMDFT.
                                    if (iTerminalDestino == -99)
                                    {
                                        DataTable dataTerminalByUser = cDatabase.BO_RunQryWithResult("SELECT TOP 1 LOGTER, LOGUSR FROM MSLOG WHERE LOGUSR = (select TOP 1 USRUSR from MSUSR WHERE USRVND = " + cStrings.sysQuotedStr(vendorCode) + ") ORDER BY LOGSTP DESC", out sErrMsg);
                                        if (sErrMsg != "")
                                        {
                                            throw new Exception(sErrMsg);
                                        }
                                        if (dataTerminalByUser != null && dataTerminalByUser.Rows.Count > 0)
                                        {
                                            iTerminalDestino = cConversions.sysStringToInt(dataTerminalByUser.Rows[0][0].ToString());
                                        }
                                        if (iTerminalDestino == -99)
                                        {
                                            iTerminalDestino = cConversions.sysStringToInt(TEMDFT);
                                        }
                                    }
                                    // The check runs only when entry 46 of DCCACL is filled, so a
                                    // header that declares no count is accepted with any number of
                                    // lines.
                                    if (cStrings.sysExtractString(row["DCCACL"].ToString(), 46, cStrings.sMSSSEPACL) != "")
                                    {
                                        //get nr of doclines in document
                                        terminalLineCount = cConversions.sysStringToInt(cStrings.sysExtractString(row["DCCACL"].ToString(), 46, cStrings.sMSSSEPACL));
                                        string sFilter = "{0}EXR = '{1}' AND {0}TPD = '{2}' AND {0}SER = '{3}' AND {0}NDC = '{4}'";
                                        DataRow[] foundRows = null;
                                        //in actual document check if has lines
                                        if (TRFDataSet.Tables["DCL"] != null)
                                        {
                                            // The filter matches DCL rows on the header's key. For
                                            // example, DCCNDC 12 with DCCEXR "A", DCCTPD "B" and
                                            // DCCSER "C" selects rows where DCLEXR = 'A' AND
                                            // DCLTPD = 'B' AND DCLSER = 'C' AND DCLNDC = '12'.
                                            foundRows = TRFDataSet.Tables["DCL"].Select(string.Format(sFilter, "DCL", row["DCCEXR"].ToString(), row["DCCTPD"].ToString(), row["DCCSER"].ToString(), row["DCCNDC"].ToString()));
                                            trfLineCount = foundRows.Length;
                                        }
                                        // A declared count of 3 against 2 matching DCL rows throws
                                        // and rolls back the whole transfer. Without a DCL table
                                        // the found count stays 0, so any declared count other
                                        // than 0 fails.
                                        if (terminalLineCount != trfLineCount)
                                        {
                                            throw new Exception(string.Format("O nº de linhas geradas no terminal({0}) é diferente do nº de linhas que vai no TRF_B_A ({1}) (Documentos). DOC:{2} {3} {4}/{5} ", terminalLineCount.ToString(), trfLineCount.ToString(), row["DCCEXR"].ToString(), row["DCCTPD"].ToString(), row["DCCSER"].ToString(), row["DCCNDC"].ToString()));
                                        }
                                    }
                                }
                                // Builds the row's log text from the first keyFieldCount columns,
                                // e.g. "DCCEXR : A - DCCTPD : B".
                                for (int j = 0; j < keyFieldCount; j++)
                                {
                                    column = tablePtr.Columns[j];
                                    if (logFields != "")
                                    {
                                        logFields = logFields + " - ";
                                    }
                                    logFields = logFields + column.ColumnName + " : " + row[column].ToString();
                                }
                                // In the field definition rows the column name sits at index 3 and
                                // the data type at index 6; the branches below compare against
                                // these positions.
                                int typeColumnIndex = 6;
                                int nameColumnIndex = 3;
                                string fieldName = "";
                                //Loop documento
                                for (int fieldIndex = 0; fieldIndex < tablePtr.Columns.Count; fieldIndex++)
                                {
                                    // Columns beyond the number of definitions are skipped, so
                                    // extra received columns never reach the INSERT and the value
                                    // count matches the template.
                                    if (fieldIndex <= (dataView.Count - 1))
                                    {
                                        fieldName = dataView[fieldIndex].Row[nameColumnIndex].ToString();
                                        column = tablePtr.Columns[fieldIndex];
                                        // sourceDocNumber is captured in every mode. It later
                                        // becomes TPDULN of the TPDMYM counter, and for tables
                                        // without an NDC field it keeps the previous row's value.
                                        if (fieldName == "DCCNDC" || fieldName == "DCLNDC")
                                            sourceDocNumber = cConversions.sysStringToInt(row[column].ToString().Trim());
                                        if (values != "")
                                        {
                                            values = values + ", ";
                                        }
                                        // The separator for both reporting lists depends on
                                        // boReportingValues alone. This works because every branch
                                        // below appends to both reporting lists or to neither.
                                        if (TEMDEST == "E" && boReportingValues != "")
                                        {
                                            boReportingValues = boReportingValues + ", ";
                                            reportingValues = reportingValues + ", ";
                                        }
                                        #region loop_TipoDest_E_reporting
                                        // In mode "E" the key fields split. values keeps the
                                        // terminal's exercise, type, series and number, while both
                                        // reporting lists get the current exercise, TPDDEST,
                                        // destSeries and destDocNumber, turning the received
                                        // document into a new one.
                                        if (TEMDEST == "E" && (fieldName == "DCCEXR" || fieldName == "DCLEXR"))
                                        {
                                            sourceExercise = row[column].ToString().Trim();
                                            values = values + cStrings.sysQuotedStr(sourceExercise);
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(exercise);
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(exercise);
                                        }
                                        else if (TEMDEST == "E" && (fieldName == "DCCTPD" || fieldName == "DCLTPD"))
                                        {
                                            sourceDocType = row[column].ToString().Trim();
                                            values = values + cStrings.sysQuotedStr(sourceDocType);
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(TPDDEST);
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(TPDDEST);
                                        }
                                        else if (TEMDEST == "E" && (fieldName == "DCCSER" || fieldName == "DCLSER"))
                                        {
                                            sourceSeries = row[column].ToString().Trim();
                                            values = values + cStrings.sysQuotedStr(sourceSeries);
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(destSeries);
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(destSeries);
                                        }
                                        else if (TEMDEST == "E" && (fieldName == "DCCNDC" || fieldName == "DCLNDC"))
                                        {
                                            // Only headers advance the number. DCL lines reuse
                                            // whatever destDocNumber is current when they are
                                            // built, which is the value left by the latest DCC
                                            // header.
                                            if (fieldName == "DCCNDC")
                                            {
                                                destDocNumber++;
                                                DataTable seriesCheck = null;
                                                // When the counter reaches the series' first number,
                                                // the series must be empty below it. Any existing
                                                // document with a lower positive number stops the
                                                // transfer.
                                                if (firstSeriesNumber == destDocNumber)
                                                {
                                                    seriesCheck = cDatabase.BO_RunQryWithResult("SELECT TOP 1 DCCNDC FROM MSDCC WHERE DCCEXR = '" + exercise + "' AND DCCTPD = '" + TPDDEST + "' AND DCCSER = '" + destSeries + "' AND DCCNDC < " + destDocNumber.ToString(), out sErrMsg);
                                                    if (sErrMsg != "")
                                                    {
                                                        throw new Exception(sErrMsg);
                                                    }
                                                    if (((seriesCheck != null) && (seriesCheck.Rows.Count > 0)) && (cConversions.sysStringToInt(seriesCheck.Rows[0][0].ToString()) > 0))
                                                    {
                                                        throw new Exception("Já existe um documento com numerador anterior nesta série. Verifique o parâmetro Primeiro número da série e os documentos já emitidos.");
                                                    }
                                                }
                                                int nextFreeNumber = 0;
                                                // Skips past numbers already used above the counter.
                                                // For example, TPDULN 10 gives 11; if MSDCC already
                                                // holds 14 for that exercise, type and series, MAX
                                                // returns 14 and the header takes 15.
                                                seriesCheck = cDatabase.BO_RunQryWithResult("SELECT MAX(DCCNDC) FROM MSDCC WHERE DCCEXR = '" + exercise + "' AND DCCTPD = '" + TPDDEST + "' AND DCCSER = '" + destSeries + "' AND DCCNDC > " + destDocNumber.ToString(), out sErrMsg);
                                                if (sErrMsg != "")
                                                {
                                                    throw new Exception(sErrMsg);
                                                }
                                                if ((seriesCheck != null) && (seriesCheck.Rows.Count > 0))
                                                {
                                                    nextFreeNumber = cConversions.sysStringToInt(seriesCheck.Rows[0][0].ToString()) + 1;
                                                }
                                                if (nextFreeNumber > destDocNumber)
                                                {
                                                    destDocNumber = nextFreeNumber;
                                                }
                                            }
                                            // The received number always goes into values, while
                                            // both reporting lists get the destination number,
                                            // e.g. 12 in the received copy and 15 in the rewritten
                                            // copy.
                                            sourceDocNumber = cConversions.sysStringToInt(row[column].ToString().Trim());
                                            values = values + sourceDocNumber.ToString();
                                            boReportingValues = boReportingValues + destDocNumber.ToString();
                                            reportingValues = reportingValues + destDocNumber.ToString();
                                        }
                                        else if (TEMDEST == "E" && fieldName == "DCCEDI")
                                        {
                                            // The four origin fields are blank or 0 in the
                                            // received copy and carry the source exercise, type,
                                            // series and number in the rewritten copy. They depend
                                            // on the EXR, TPD, SER and NDC fields coming earlier
                                            // in FDIdx order.
                                            values = values + cStrings.sysQuotedStr("");
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(sourceExercise);
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(sourceExercise);
                                        }
                                        else if (TEMDEST == "E" && fieldName == "DCCTDI")
                                        {
                                            values = values + cStrings.sysQuotedStr("");
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(sourceDocType);
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(sourceDocType);
                                        }
                                        else if (TEMDEST == "E" && fieldName == "DCCSDI")
                                        {
                                            values = values + cStrings.sysQuotedStr("");
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(sourceSeries);
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(sourceSeries);
                                        }
                                        else if (TEMDEST == "E" && fieldName == "DCCNDI")
                                        {
                                            values = values + "0";
                                            boReportingValues = boReportingValues + sourceDocNumber.ToString();
                                            reportingValues = reportingValues + sourceDocNumber.ToString();
                                        }
                                        else if (TEMDEST == "E" && fieldName == "DCCLUS")
                                        {
                                            // The received copy keeps the user, cut to FDLen with
                                            // apostrophes doubled; the rewritten copy is assigned
                                            // to sUserDestino.
                                            values = values + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(sUserDestino);
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(sUserDestino);
                                        }
                                        else if (TEMDEST == "E" && fieldName == "DCCFCH")
                                        {
                                            // The received copy is stored with DCCFCH "S", while
                                            // both rewritten copies get "N".
                                            values = values + cStrings.sysQuotedStr("S");
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr("N");  //MyMSS doc don't come closed
                                            reportingValues = reportingValues + cStrings.sysQuotedStr("N");  //MyMSS doc don't come closed
                                        }
                                        else if (TEMDEST == "E" && fieldName == "DCCARO")
                                        {
                                            values = values + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                            // A warehouse configured on the TPDDEST counter takes
                                            // precedence. Otherwise entry 4 of the vendor user's
                                            // USRACL goes to DCCARO unless vendorWarehouseAsTarget
                                            // is "S"; in that case it goes to DCCARD and DCCARO
                                            // stays blank.
                                            if (destSourceWarehouse != "" || destTargetWarehouse != "")
                                            {
                                                boReportingValues = boReportingValues + cStrings.sysQuotedStr(destSourceWarehouse);
                                                reportingValues = reportingValues + cStrings.sysQuotedStr(destSourceWarehouse);
                                            }
                                            else if (vendorWarehouseAsTarget != "S")
                                            {
                                                boReportingValues = boReportingValues + cStrings.sysQuotedStr(cStrings.sysExtractString(vendorUserAcl, 4, cStrings.sMSSSEPACL));
                                                reportingValues = reportingValues + cStrings.sysQuotedStr(cStrings.sysExtractString(vendorUserAcl, 4, cStrings.sMSSSEPACL));
                                            }
                                            else
                                            {
                                                boReportingValues = boReportingValues + cStrings.sysQuotedStr("");
                                                reportingValues = reportingValues + cStrings.sysQuotedStr("");
                                            }
                                        }
                                        else if (TEMDEST == "E" && fieldName == "DCCARD")
                                        {
                                            values = values + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                            // Mirror of DCCARO for the target side. For example,
                                            // with no counter warehouses, flag "S" and vendor
                                            // entry "W1", the rewritten copy gets DCCARO '' and
                                            // DCCARD 'W1'.
                                            if (destSourceWarehouse != "" || destTargetWarehouse != "")
                                            {
                                                boReportingValues = boReportingValues + cStrings.sysQuotedStr(destTargetWarehouse);
                                                reportingValues = reportingValues + cStrings.sysQuotedStr(destTargetWarehouse);
                                            }
                                            else if (vendorWarehouseAsTarget == "S")
                                            {
                                                boReportingValues = boReportingValues + cStrings.sysQuotedStr(cStrings.sysExtractString(vendorUserAcl, 4, cStrings.sMSSSEPACL));
                                                reportingValues = reportingValues + cStrings.sysQuotedStr(cStrings.sysExtractString(vendorUserAcl, 4, cStrings.sMSSSEPACL));
                                            }
                                            else
                                            {
                                                boReportingValues = boReportingValues + cStrings.sysQuotedStr("");
                                                reportingValues = reportingValues + cStrings.sysQuotedStr("");
                                            }
                                        }
                                        else if (TEMDEST == "E" && fieldName == "DCCTIP")
                                        {
                                            // The rewritten copy takes the document type
                                            // configured on the TPDDEST counter row.
                                            values = values + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(destDocType);
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(destDocType);
                                        }
                                        else if (((TEMDEST == "E") && (fieldName == "DCCMIN")) & bSmtpSalesman)
                                        {
                                            // With the salesman switch on, the back-office
                                            // rewritten copy gets the [MYMEMLVND] tag appended
                                            // inside its quoted text, while the export copy stays
                                            // untagged. With the switch off, DCCMIN falls through
                                            // to the generic text handling.
                                            values = values + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''") + "[MYMEMLVND]");
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                        }
                                        else if (TEMDEST == "E" && fieldName == "DCCACL")
                                        {
                                            //notificações push
                                            string aclValue = cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                            // aclValue is already quoted, so entry 53 is read and
                                            // written on the quoted text. If the document already
                                            // carries the DOCSTSINTEGRA status, email and push are
                                            // suppressed; entry 53 is then set to that status, and
                                            // the same value goes into all three lists.
                                            if (docStatusIntegra != "")
                                            {
                                                if (docStatusIntegra == cStrings.sysExtractString(aclValue, 53, cStrings.sMSSSEPACL))
                                                {
                                                    bSendEmail = false;
                                                    bSendPush = false;
                                                }
                                                aclValue = cStrings.sysSetString(aclValue, 53, cStrings.sMSSSEPACL.ToString(), docStatusIntegra);
                                            }
                                            values = values + aclValue;
                                            boReportingValues = boReportingValues + aclValue;
                                            reportingValues = reportingValues + aclValue;
                                        }
                                        else if (TEMDEST == "E" && (fieldName == "DCCDTA" || fieldName == "DCCDUA"))
                                        {
                                            // The rewritten copy is stamped with the time of the
                                            // transfer: the current date for DCCDTA and DCCDUA
                                            // here, and the first six characters of the time
                                            // string for DCCHOR and DCCHUA below.
                                            values = values + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(cConversions.sysDateToMSSDate(DateTime.Now));
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(cConversions.sysDateToMSSDate(DateTime.Now));
                                        }
                                        else if (TEMDEST == "E" && (fieldName == "DCCHOR" || fieldName == "DCCHUA"))
                                        {
                                            values = values + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(cStrings.sysLeft(cConversions.sysTimeToMSSTime(DateTime.Now, false, false), 6));
                                            reportingValues = reportingValues + cStrings.sysQuotedStr(cStrings.sysLeft(cConversions.sysTimeToMSSTime(DateTime.Now, false, false), 6));
                                        }
                                        else if (dataView[fieldIndex].Row[typeColumnIndex].ToString() == "NUM")
                                        {
                                            // Numbers are written unquoted, and a comma becomes a
                                            // dot so the literal does not depend on culture. For
                                            // example, 12.5 formatted under a comma-decimal
                                            // culture as "12,5" is sent as 12.5.
                                            values = values + cConversions.sysStringToDouble(row[column].ToString()).ToString().Replace(",", ".");
                                            if (TEMDEST == "E")
                                            {
                                                boReportingValues = boReportingValues + cConversions.sysStringToDouble(row[column].ToString()).ToString().Replace(",", ".");
                                                reportingValues = reportingValues + cConversions.sysStringToDouble(row[column].ToString()).ToString().Replace(",", ".");
                                            }
                                        }
                                        #endregion
                                        else
                                        {
                                            #region loop_update_fields
                                            // Unless CFGIgnoreSize is "1", text is cut to the
                                            // FDLen of its definition, e.g. "ABCDEFG" with FDLen 5
                                            // becomes "ABCDE". Apostrophes in the generic fields
                                            // become ´, so O'Neil is sent as O´Neil and does not
                                            // close the literal early.
                                            if (cDatabase.pGetParValue("CFGIgnoreSize") != "1")
                                            {
                                                if (fieldName == "DCCCLI")
                                                {
                                                    if ((fieldName == "DCTLOT") || (fieldName == "DCTNSR"))
                                                    {
                                                        values = values + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                                        if (TEMDEST == "E")
                                                        {
                                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                                            reportingValues = reportingValues + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "''"));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        values = values + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())));
                                                        if (TEMDEST == "E")
                                                        {
                                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())));
                                                            reportingValues = reportingValues + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    values = values + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "´"));
                                                    if (TEMDEST == "E")
                                                    {
                                                        boReportingValues = boReportingValues + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "´"));
                                                        reportingValues = reportingValues + cStrings.sysQuotedStr(cStrings.sysLeft(row[column].ToString().Trim(), cConversions.sysStringToInt(dataView[fieldIndex].Row["FDLen"].ToString())).Replace("'", "´"));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With CFGIgnoreSize "1", text passes at full
                                                // length. Only DCCCLI has its apostrophes replaced;
                                                // other fields are only trimmed.
                                                if (fieldName == "DCCCLI")
                                                {
                                                    if ((fieldName == "DCTLOT") || (fieldName == "DCTNSR"))
                                                    {
                                                        values = values + cStrings.sysQuotedStr(row[column].ToString().Trim().Replace("'", "''"));
                                                        if (TEMDEST == "E")
                                                        {
                                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(row[column].ToString().Trim().Replace("'", "''"));
                                                            reportingValues = reportingValues + cStrings.sysQuotedStr(row[column].ToString().Trim().Replace("'", "''"));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        values = values + cStrings.sysQuotedStr(row[column].ToString().Trim().Replace("'", "´"));
                                                        if (TEMDEST == "E")
                                                        {
                                                            boReportingValues = boReportingValues + cStrings.sysQuotedStr(row[column].ToString().Trim().Replace("'", "´"));
                                                            reportingValues = reportingValues + cStrings.sysQuotedStr(row[column].ToString().Trim().Replace("'", "´"));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    values = values + cStrings.sysQuotedStr(row[column].ToString().Trim());
                                                    if (TEMDEST == "E")
                                                    {
                                                        boReportingValues = boReportingValues + cStrings.sysQuotedStr(row[column].ToString().Trim());
                                                        reportingValues = reportingValues + cStrings.sysQuotedStr(row[column].ToString().Trim());
                                                    }
                                                }
                                            }
                                            #endregion
                                        }
                                    }
                                }
                                // Every back-office row ends with 'N' and the destination
                                // terminal. The export list gets only 'N', so its template must
                                // have one trailing column fewer.
                                values = values + ",'N'," + iTerminalDestino.ToString();
                                if (TEMDEST == "E")
                                {
                                    boReportingValues = boReportingValues + ",'N'," + iTerminalDestino.ToString();
                                    reportingValues = reportingValues + ",'N'";
                                }
                                // The key-field line is logged before the insert, so a failing row
                                // is already identified in the log when the error status is set.
                                if (!bIsRetryingToPC)
                                {
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, this.sLogStamp, logFields, "", "", cDatabase.LogStatus.SUCCESS, logOrder, cDatabase.iLogType, ref sErrMsg, "", "", "", 0, 0);
                                }
                                if (sErrMsg != "")
                                {
                                    throw new Exception(sErrMsg);
                                }
                                //Insere documento BO
                                queryOk = cDatabase.BO_RunQryNoResult(string.Format(sql, values), out sErrMsg);
                                if (sErrMsg != "")
                                {
                                    throw new Exception(sErrMsg);
                                }
                                // Mode "E" writes the rewritten copy twice, into the back-office
                                // tables and into the export database. A false result from the
                                // export database aborts the transfer.
                                if (TEMDEST == "E")
                                {
                                    //Insere documento Reporting
                                    queryOk = cDatabase.BO_RunQryNoResult(string.Format(boReportingSql, boReportingValues), out sErrMsg);
                                    if (sErrMsg != "")
                                    {
                                        throw new Exception(sErrMsg);
                                    }
                                    if (!cDatabase.TrfToPCMyMSS_Database.ExecuteNonQuery(string.Format(reportingSql, reportingValues)))
                                    {
                                        throw new Exception("Erro ao inserir na base de dados de exportação");
                                    }
                                }
                                // Reached only when the insert reports failure with an empty
                                // sErrMsg, since a non-empty message has already thrown above. In
                                // mode "E" queryOk reflects the rewritten back-office insert.
                                if (!queryOk)
                                {
                                    failedErrMsg = sErrMsg;
                                    if (!bIsRetryingToPC)
                                    {
                                        string trfLine = "";
                                        // The failed row is converted back into a transfer line,
                                        // so the error log holds the record together with the
                                        // statement that failed.
                                        trfLine = trfLine + cDatabase.pCreateTRFLine(dataView, "A", tablePtr.TableName, row, 1, false) + "\r\n";
                                        cDriver.pSetLogStatus(this.sLogStamp, cDatabase.LogStatus.ERROR, sErrMsg + "\r\n" + string.Format(sql, values), trfLine, ref sErrMsg);
                                    }
                                    else
                                    {
                                        cDriver.pAddLog(cDatabase.iSyncTerminal, this.sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.ERROR, logOrder, cDatabase.iLogType, ref sErrMsg, "", "", "", 0, 0);
                                    }
                                    if (sErrMsg != "")
                                    {
                                        cDatabase.pSetParValue("CFGStopOnError", "1");
                                        cDatabase.pWriteException(sErrMsg);
                                    }
                                    // Sets error code 9 and rolls back here. The exception then
                                    // enters the outer catch, which logs again, sets code 11 and
                                    // rolls back once more.
                                    cDatabase.iErrorCode = 9;
                                    cDatabase.BO_Rollback(ref sErrMsg);
                                    throw new Exception(failedErrMsg);
                                }
                                // Both counters are written after every row of every table,
                                // including DCL lines. TPDMYM stores the last received number and,
                                // in mode "E", TPDDEST stores the last rewritten number, which the
                                // next header reads again.
                                cDatabase.BO_RunQryNoResult("UPDATE MSTPD SET TPDULN = " + sourceDocNumber.ToString() + " WHERE TPDCOD = '" + TPDMYM + "' AND TPDTER = -1", out sErrMsg); //last TPD document number
                                if (sErrMsg != "")
                                {
                                    throw new Exception("Ocorreu um erro ao verificar o numerador do documento " + TPDDEST + " necessário para a integração no ERP");
                                }
                                if (TEMDEST == "E")
                                {
                                    cDatabase.BO_RunQryNoResult("UPDATE MSTPD SET TPDULN = " + destDocNumber.ToString() + " WHERE TPDCOD = '" + TPDDEST + "' AND TPDTER = -1", out sErrMsg); //destination TPD document number
                                    if (sErrMsg != "")
                                    {
                                        throw new Exception("Ocorreu um erro ao verificar o numerador do documento " + TPDDEST + " necessário para a integração no ERP");
                                    }
                                }
                                // CFGTimeWaitToPC is a pause in milliseconds after each row,
                                // passed to Thread.Sleep. It must parse as an integer, or the
                                // transfer aborts.
                                if (int.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                                {
                                    System.Threading.Thread.Sleep(int.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                                }
                            }
                        }
                    }
                }
                #endregion
                #region TipoDest == "E"
                // The export file starts as a copy of the template, so every table except MSDCC
                // and MSDCL is dropped before its transaction is committed; a failed drop aborts
                // the transfer.
                if (TEMDEST == "E" && cDatabase.TrfToPCMyMSS_Database.bConnected)
                {
                    DataTable data = null;
                    if (cDatabase.TrfToPCMyMSS_Database.ExecuteQuery("SELECT tbl_name FROM sqlite_master WHERE type = 'table'", ref data))
                    {
                        if ((data != null) && (data.Rows.Count > 0))
                        {
                            foreach (DataRow row in data.Rows)
                            {
                                if (((row[0].ToString().ToUpper() != "MSDCC") && (row[0].ToString().ToUpper() != "MSDCL")) && (!cDatabase.TrfToPCMyMSS_Database.ExecuteNonQuery("DROP TABLE IF EXISTS " + row[0].ToString())))
                                {
                                    throw new Exception("Erro ao eliminar a tabela " + row[0].ToString());
                                }
                            }
                        }
                    }
                    // The export transaction is committed before the back-office commit. If the
                    // later commit fails, the catch still deletes the export file.
                    cDatabase.TrfToPCMyMSS_Database.CommitTransaction();
                }
                #endregion



                //this.sTerFolder is the path that has the file we are sending
                //like TR0006/ToPC/
                string terminalFolder = this.sTerFolder;
                if (cStrings.sysRight(terminalFolder, 1) != @"\")
                {
                    terminalFolder = terminalFolder + @"\";
                }
                // The source transfer file is deleted, and iNTimesToPC is reset to 1. Its
                // connection is closed first, so the file is not held open at the moment of
                // deletion.
                if ((sSDFFileNameToWork != ""))
                {
                    if (cDatabase.Trf_Database.bConnected)
                    {
                        cDatabase.Trf_Database.CloseDatabase();
                    }
                    File.Delete(sSDFFileNameToWork);
                    cDatabase.iNTimesToPC = 1;
                }
                // The export database is closed after its commit, so the file is complete on disk
                // when the back-office transaction commits.
                if (sFileToPCByMYMSS != "")
                {
                    if (cDatabase.TrfToPCMyMSS_Database.bConnected)
                    {
                        cDatabase.TrfToPCMyMSS_Database.CloseDatabase();
                    }
                }
                if (cDatabase.BO_Commit(ref sErrMsg))
                {
                    // Notifications run only after a successful commit and describe the last
                    // rewritten header: exercise, TPDDEST, destSeries and destDocNumber as they
                    // stand after the loop.
                    if (bSendEmail | bSendPush)
                    {
                        if (bSendPush)
                        {
                            // Push also needs the global PUSH_SEND parameter to convert to 1; a
                            // missing row turns push off.
                            DataTable sendSetting = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = 'PUSH_SEND'", out sErrMsg);
                            if (sErrMsg != "")
                            {
                                throw new Exception(sErrMsg);
                            }
                            if (sendSetting != null && sendSetting.Rows.Count > 0)
                            {
                                bSendPush = cConversions.sysStringToInt(sendSetting.Rows[0][0].ToString()) == 1;
                            }
                            else
                            {
                                bSendPush = false;
                            }
                            if (bSendPush)
                            {
                                if (!bIsRetryingToPC)
                                {
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, this.sLogStamp, string.Format(GetResourceString("InfMsg_SendNotification"), exercise, TPDDEST, destSeries, destDocNumber), "", "", cDatabase.LogStatus.SUCCESS, logOrder, cDatabase.iLogType, ref sErrMsg, "", "", "", 0, 0);
                                    if (sErrMsg != "")
                                    {
                                        throw new Exception(sErrMsg);
                                    }
                                }
                                MyMSSSendNotification(exercise, TPDDEST, destSeries, destDocNumber, docStatusIntegra, 2);
                            }
                        }
                        if (bSendEmail)
                        {
                            // Email likewise needs SMTP_SEND to convert to 1 before
                            // MyMSSSendNotification is called.
                            DataTable sendSetting = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = 'SMTP_SEND'", out sErrMsg); //smtp
                            if (sErrMsg != "")
                            {
                                throw new Exception(sErrMsg);
                            }
                            if (sendSetting != null && sendSetting.Rows.Count > 0)
                            {
                                bSendEmail = cConversions.sysStringToInt(sendSetting.Rows[0][0].ToString()) == 1;
                            }
                            else
                            {
                                bSendEmail = false;
                            }
                            if (bSendEmail)
                            {
                                MyMSSSendNotification(exercise, TPDDEST, destSeries, destDocNumber, docStatusIntegra, 1);
                            }
                        }
                    }
                }
                else
                {
                    // A failed commit rolls back and throws, so the catch logs the commit error.
                    cDatabase.BO_Rollback(ref sErrMsg);
                    throw new Exception(sErrMsg);
                }
            }
            catch (Exception exception)
            {
                // The error is recorded on the log entry of this stamp, error code 11 is set, and
                // the message goes to the exception log. A failed status write also sets
                // CFGStopOnError.
                cDriver.pSetLogStatus(this.sLogStamp, cDatabase.LogStatus.ERROR, exception.Message, "", ref sErrMsg);
                cDatabase.iErrorCode = 11;
                cDatabase.pWriteException(exception.Message);
                if (sErrMsg != "")
                {
                    cDatabase.pSetParValue("CFGStopOnError", "1");
                    cDatabase.pWriteException(sErrMsg);
                }
                // Both stores are rolled back. The export transaction is rolled back only in mode
                // "E" while its connection is still open.
                cDatabase.BO_Rollback(ref sErrMsg);
                if (TEMDEST == "E" && cDatabase.TrfToPCMyMSS_Database.bConnected)
                {
                    cDatabase.TrfToPCMyMSS_Database.RollbackTransaction();
                }
                // Any export file that was named during the run is closed and deleted, so a partly
                // written file is not left in the terminal's ToPC folder.
                if (sFileToPCByMYMSS != "")
                {
                    if (cDatabase.TrfToPCMyMSS_Database.bConnected)
                    {
                        cDatabase.TrfToPCMyMSS_Database.CloseDatabase();
                    }
                    System.IO.File.Delete(sFileToPCByMYMSS);
                }
                // Marks the run as failed for the caller, since the exception is swallowed here.
                iErroLogs = 1;
            }
        }
    }
}
