/*
 * Pushes the records held in TRFDataSet into the configured ERP through its API, one table group
 * at a time, and writes each record's outcome to the sync log. The method connects to the ERP
 * database, applies ERP-specific parameters chosen by CFGERPCode and initialises the API. It then
 * walks DIA, CLI, LCE, CNT, SRV, the merged DCC/RCC documents, DPS, the visit tables VIS/RTV and
 * AGD in that fixed order. A record that integrates has its FILEPOS, and those of its child rows,
 * passed to pReplaceStxByEtx; a failed record is logged, sets cDatabase.iErrorCode, and then
 * either stops the pass or may trigger a notification email before the pass continues.
 * bIsRetryingToPC, sLogStamp, bAPILoaded and the cDatabase parameters are shared with the rest of
 * the class, and the finally block unloads the API on every exit.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Data.SqlClient;
using System.Data;
using System.Windows.Threading;
using System.Threading;
using System.Resources;
using Resources = ToPC.Properties.Resources;

using System.Net.NetworkInformation;

using MSSDatabase;
using MSSDriver;
using MSSDefinitions;
using MSSDUtils;
using System.Data.OleDb;

using System.Security.Permissions;


namespace ToPC
{
    /// <summary>
    /// Lógica interna para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reports its outcome only through cDatabase.iErrorCode and the log under sLogStamp, never
        /// through a return value. Setup failures set 3 (connect) or 4 (parameters or API init),
        /// record failures set 5, 6, 7 or 12 depending on the section, and an exception sets 10.
        /// The code is set back to 0 only by a successfully integrated document. Callers must
        /// therefore read iErrorCode after the call. The code does not read sFileNameBackup
        /// anywhere in the method.
        /// </summary>
        private void pProcessToPCERP_API( string sFileNameBackup)
        {
            // Order value passed to every pAddLog call. It stays 0 for the connection and setup
            // entries. Each section reloads it from cDatabase.iLogOrder only after that section's
            // header entry has been written, so the header still carries the previous value.
            int iLogOrder = 0;
            // Sort keys for the DCC/RCC merge. Each holds the DTA text followed by sysLeft(HOR,
            // 6), parsed as one Int64: iDtHor for the next candidate of the primary table and
            // iDtHorCC for the next candidate of the secondary table.
            Int64 iDtHor = 0, iDtHorCC = 0;
            // Next unread row positions in the primary (iIdx) and secondary (iIdxCC) document
            // tables. Each grows by one whenever its table supplies the row that is merged next,
            // and neither is ever decremented.
            int iIdx = 0, iIdxCC = 0;
            // Child row sets returned by DataTable.Select for the current document or service.
            // DataTable.Select returns an array, possibly empty, so these are null only when their
            // table is absent from TRFDataSet.
            DataRow[] dtCLs =null;
            DataRow[] dtDCTs = null;
            DataRow[] dtCPs = null;
            DataRow[] dtARTs = null;
            DataRow[] dtRCIs = null;
            // dtLines is the primary document table (DCC when present, otherwise RCC). dtPS is set
            // only when both DCC and RCC exist, and then it holds RCC as the second stream of the
            // merge.
            DataTable dtLines = null, dtPS = null;
            // dtLine is the document row being integrated. dtLineCC and dtCP are the current
            // candidates from the primary and secondary tables, and dtLine is set to one of them
            // on each pass of the merge loop.
            DataRow dtLine = null, dtLineCC = null, dtCP = null;
            string strSQL, strSQLL, strSQLLStat;
            // Table names that also serve as column prefixes. For example, with sDocTypeCP "RCC"
            // the key columns read are "RCCEXR", "RCCTPD", "RCCSER" and "RCCNDC", and the date and
            // time come from "RCCDTA" and "RCCHOR".
            string sDocType = "", sDocTypePS = "", sDocTypeCP = "";
            // One variable carries both the error text of the ERP calls and the status of each log
            // write. pAddLog and pSetLogStatus receive it by ref, so after any log call a
            // non-empty value means the log write itself failed. That is the condition every later
            // `sErrMsg != ""` check tests.
            string sErrMsg = "";

            // Result of the most recent API init or Integra call. Every branch below decides
            // between the success path and the failure path from this value.
            bool bToPC = true;
            // Declared once for the whole pass. Once a notification has loaded it, it stays
            // non-null, so every later notification check in any section passes its `sLogSQLFiles
            // != null` test.
            string[] sLogSQLFiles = null;

            try
            {
                // The two AssemblyResolve handlers are attached before the ERP API is initialised.
                // Any assembly the runtime fails to locate while the API loads is then offered to
                // them.
                AppDomain currentDomain = AppDomain.CurrentDomain;
                currentDomain.AssemblyResolve += new ResolveEventHandler(currentDomain_AssemblyResolve);
                currentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolvePRI);

                // When bIsRetryingToPC is set, informational entries are not written; only
                // failures are logged, and they use the short "RETRY_TOPC" form.
                if (!bIsRetryingToPC)
                {
                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ConnectERPDB"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                    if (sErrMsg != "")
                    {
                        // A failed log write sets CFGStopOnError to "1" and records the text
                        // through pWriteException. Every stop check below reads that parameter, so
                        // one failed log write anywhere turns the next record failure, in any
                        // section, into the end of the pass.
                        cDatabase.pSetParValue("CFGStopOnError", "1");
                        cDatabase.pWriteException(sErrMsg);
                    }
                }


                // On a failed connection the method returns with iErrorCode 3. The finally block
                // still calls pToPCERP_UnloadAPI, even though the API was never initialised.
                if (!cDatabase.ERP_Connect(ref sErrMsg))
                {
                    // In retry mode the entry's message is the literal "RETRY_TOPC" and the
                    // connection error becomes the detail. In normal mode a localized message is
                    // used instead.
                    if (!bIsRetryingToPC)
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_ConnectERPDB"), sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);
                    else
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                    if (sErrMsg != "")
                    {
                        cDatabase.pSetParValue("CFGStopOnError", "1");
                        cDatabase.pWriteException(sErrMsg);
                    }

                    cDatabase.iErrorCode = 3;
                    return;
                }

                // pSetArtParams runs only when CFGERPCode is "1".
                if (cDatabase.pGetParValue("CFGERPCode") == "1")
                    pSetArtParams(out sErrMsg);

                // This check runs whatever the ERP code is. When pSetArtParams did not run, it
                // tests whatever text the connection step and its log write left in sErrMsg.
                if (sErrMsg != "")
                {
                    if (!bIsRetryingToPC)
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_InitERPPAram"), sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);
                    else
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                    if (sErrMsg != "")
                    {
                        cDatabase.pSetParValue("CFGStopOnError", "1");
                        cDatabase.pWriteException(sErrMsg);
                    }

                    // Failures in parameter setup and in API initialisation share iErrorCode 4.
                    cDatabase.iErrorCode = 4;
                    return;
                }

                // Each of these setters runs only for its CFGERPCode value ("5" and "4"). They
                // take no error output, so nothing after them checks their result.
                if (cDatabase.pGetParValue("CFGERPCode") == "5")
                    pSetGcoParams();

                if (cDatabase.pGetParValue("CFGERPCode") == "4")
                    pSetNxtParams();

                if (!bIsRetryingToPC)
                {
                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_InitAPI"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                    if (sErrMsg != "")
                    {
                        cDatabase.pSetParValue("CFGStopOnError", "1");
                        cDatabase.pWriteException(sErrMsg);
                    }


                }

                // Every Integra call below depends on this initialisation. On failure the method
                // returns before bAPILoaded is set, and the finally block still unloads.
                bToPC = pToPCERP_InitAPI(out sErrMsg);

                if (!bToPC)
                {
                    if (!bIsRetryingToPC)
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_InitAPI"), sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);
                    else
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                    if (sErrMsg != "")
                    {
                        cDatabase.pSetParValue("CFGStopOnError", "1");
                        cDatabase.pWriteException(sErrMsg);
                    }

                    cDatabase.iErrorCode = 4;
                    return;
                }

                // Set only after pToPCERP_ToPCERP_InitAPI succeeds; nothing in this method clears
                // it again.
                bAPILoaded = true;

                // CFGTimeWaitToPC is parsed as milliseconds for Thread.Sleep. A value that
                // Int32.Parse rejects throws, reaches the catch block and ends the pass with
                // iErrorCode 10. The same pause follows every record in every section, whether the
                // record failed or not.
                if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                    Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));



                // Tables.IndexOf returns -1 for a table name that is not in the DataSet, so a
                // section runs only when its table exists.
                if (TRFDataSet.Tables.IndexOf("DIA") >= 0)
                {
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessMSDIA"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                        if (sErrMsg != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sErrMsg);
                        }
                    }

                    // iLogOrder is taken here, after the DIA header entry, so the per-record
                    // entries of this section share the order value that the header entry leaves
                    // in cDatabase.iLogOrder.
                    iLogOrder = cDatabase.iLogOrder;

                    // Rows are integrated in table order. A failure ends the loop only when
                    // CFGStopOnError is "1".
                    foreach (DataRow dt in TRFDataSet.Tables["DIA"].Rows)
                    {
                        if (!bIsRetryingToPC)
                        {
                            // The per-record entry shows DIADTI and DIAHRI through the
                            // InfMsg_ProcessDiaInfo format string.
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("InfMsg_ProcessDiaInfo"), dt["DIADTI"].ToString(), dt["DIAHRI"].ToString()), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }
                        }

                        // A false result with the error text in sErrMsg sends this row down the
                        // failure path below.
                        bToPC = pToPCERP_IntegraDia(dt, out sErrMsg);

                        if (bToPC)
                        {
                            // FILEPOS is parsed with Int32.Parse, so a missing or non-numeric
                            // value throws into the catch block. The row is passed to
                            // pReplaceStxByEtx only after a successful integration, so a failed
                            // row is left as it was.
                            pReplaceStxByEtx(Int32.Parse(dt["FILEPOS"].ToString()), "DIA");
                        }
                        else
                        {
                            if (!bIsRetryingToPC)
                            {
                                // Selects the DIA field definitions in FDIdx order, which
                                // pCreateTRFLine uses to rebuild the failed row as a text line.
                                DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'DIA'", "FDIdx", DataViewRowState.CurrentRows);
                                // The rebuilt line is stored with the error status of the log
                                // identified by sLogStamp, so the failed record can be read back
                                // from the log.
                                cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, cDatabase.pCreateTRFLine(fil, "A", "DIA", dt,
                                    1, false), ref sErrMsg);
                            }
                            else
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);


                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }

                            // iErrorCode 5 is shared by the DIA, CLI, LCE and CNT sections.
                            cDatabase.iErrorCode = 5;

                            // The API is unloaded and the method returns. Because finally also
                            // calls pToPCERP_UnloadAPI, the unload runs twice on this path.
                            if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                    {
                                        pToPCERP_UnloadAPI(out sErrMsg);
                                        return;
                                    }
                                    else
                                    {
                                        // A notification is considered only when bTestEmail is
                                        // false, CFGNotActive is "1" and bMYMSS is false.
                                        if (!bTestEmail)
                                        {
                                            if (cDatabase.pGetParValue("CFGNotActive") == "1" && !bMYMSS)
                                            {
                                                // With CFGSendEmailWithLOGSQL "1", the LOGSQL* files
                                                // of the terminal's ToPC folder are collected for
                                                // the message. Directory.GetFiles returns an empty
                                                // array rather than null when nothing matches, so
                                                // the non-null test below still passes.
                                                if (cDatabase.pGetParValue("CFGSendEmailWithLOGSQL") == "1")
                                                    sLogSQLFiles = Directory.GetFiles(
                                                                            sTerFolder
                                                                                + @"\ToPC", "LOGSQL*.*");
                                                // CFGNotInfo "3" suppresses the message entirely.
                                                // Otherwise it is sent when CFGNotSync is "1", when
                                                // CFGNotSync is "2" (iErrorCode was just set above
                                                // zero, so that half always holds here), or when
                                                // LOGSQL files were collected.
                                                if (cDatabase.pGetParValue("CFGNotInfo") != "3")
                                                    if ((cDatabase.pGetParValue("CFGNotSync") == "1") ||
                                                            ((cDatabase.pGetParValue("CFGNotSync") == "2") &&
                                                             (cDatabase.iErrorCode > 0)) ||
                                                            sLogSQLFiles != null)
                                                    {
                                                        // Each notification site writes iErrorCode with its
                                                        // own suffix, so the exception log shows which
                                                        // section's branch sent the message.
                                                        cDatabase.pWriteException(cDatabase.iErrorCode.ToString()+"  1");
                                                        SendEmailMsg(sLogSQLFiles);
                                                    }
                                            }
                                        }
                                    }
                        }

                        // Pauses after each DIA row, including rows that failed and did not stop
                        // the pass.
                        if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                            Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                    }
                }

                // Client section. It follows the DIA pattern: integrate, pass FILEPOS to
                // pReplaceStxByEtx on success, and log with the rebuilt line on failure.
                if (TRFDataSet.Tables.IndexOf("CLI") >= 0)
                {
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessClients"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                        if (sErrMsg != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sErrMsg);
                        }
                    }

                    iLogOrder = cDatabase.iLogOrder;

                    foreach (DataRow dt in TRFDataSet.Tables["CLI"].Rows)
                    {
                        if (!bIsRetryingToPC)
                        {
                            // CLICOD and CLINOM are passed to String.Format as objects, so a
                            // DBNull value formats as empty text.
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("InfMsg_ProcessCliInfo"), dt["CLICOD"], dt["CLINOM"]), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }
                        }

                        // Client rows go through pToPCERP_IntegraCli one by one. A failure sets
                        // iErrorCode 5, the same code as the other simple sections.
                        bToPC = pToPCERP_IntegraCli(dt, out sErrMsg);

                        if (bToPC)
                        {
                            pReplaceStxByEtx(Int32.Parse(dt["FILEPOS"].ToString()), "CLI");
                        }
                        else
                        {
                            if (!bIsRetryingToPC)
                            {
                                DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'CLI'", "FDIdx", DataViewRowState.CurrentRows);
                                cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, cDatabase.pCreateTRFLine(fil, "A", "CLI", dt,
                                    1, false), ref sErrMsg);
                            }
                            else
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);


                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }

                            // Overwrites any code set by an earlier section. Only the most recent
                            // failure's code survives unless a document later resets it to 0.
                            cDatabase.iErrorCode = 5;

                            if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                    {
                                        pToPCERP_UnloadAPI(out sErrMsg);
                                        return;
                                    }
                                    else
                                    {
                                        if (!bTestEmail)
                                        {
                                            if (cDatabase.pGetParValue("CFGNotActive") == "1" && !bMYMSS)
                                            {
                                                if (cDatabase.pGetParValue("CFGSendEmailWithLOGSQL") == "1")
                                                    sLogSQLFiles = Directory.GetFiles(
                                                                            sTerFolder
                                                                                + @"\ToPC", "LOGSQL*.*");
                                                if (cDatabase.pGetParValue("CFGNotInfo") != "3")
                                                    if ((cDatabase.pGetParValue("CFGNotSync") == "1") ||
                                                            ((cDatabase.pGetParValue("CFGNotSync") == "2") &&
                                                             (cDatabase.iErrorCode > 0)) ||
                                                            sLogSQLFiles != null)
                                                    {
                                                        // The suffix "2" marks the client branch in the
                                                        // exception log.
                                                        cDatabase.pWriteException(cDatabase.iErrorCode.ToString()+"  2");
                                                        SendEmailMsg(sLogSQLFiles);
                                                    }
                                                    
                                            }
                                        }
                                    }
                        }

                        if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                            Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                    }
                }

                // LCE section; each row is logged with LCELCE and LCEDSC.
                if (TRFDataSet.Tables.IndexOf("LCE") >= 0)
                {
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessLocaisEntrega"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                        if (sErrMsg != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sErrMsg);
                        }
                    }

                    iLogOrder = cDatabase.iLogOrder;

                    foreach (DataRow dt in TRFDataSet.Tables["LCE"].Rows)
                    {
                        if (!bIsRetryingToPC)
                        {
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("InfMsg_ProcessLCEInfo"), dt["LCELCE"], dt["LCEDSC"]), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }
                        }

                        // LCE rows are integrated through pToPCERP_IntegraMor.
                        bToPC = pToPCERP_IntegraMor(dt, out sErrMsg);

                        if (bToPC)
                        {
                            pReplaceStxByEtx(Int32.Parse(dt["FILEPOS"].ToString()), "LCE");
                        }
                        else
                        {
                            if (!bIsRetryingToPC)
                            {
                                DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'LCE'", "FDIdx", DataViewRowState.CurrentRows);
                                cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, cDatabase.pCreateTRFLine(fil, "A", "LCE", dt,
                                    1, false), ref sErrMsg);
                            }
                            else
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);


                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }

                            cDatabase.iErrorCode = 5;

                            if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                    {
                                        pToPCERP_UnloadAPI(out sErrMsg);
                                        return;
                                    }
                                    else
                                    {
                                        if (!bTestEmail)
                                        {
                                            if (cDatabase.pGetParValue("CFGNotActive") == "1" && !bMYMSS)
                                            {
                                                if (cDatabase.pGetParValue("CFGSendEmailWithLOGSQL") == "1")
                                                    sLogSQLFiles = Directory.GetFiles(
                                                                            sTerFolder
                                                                                + @"\ToPC", "LOGSQL*.*");
                                                if (cDatabase.pGetParValue("CFGNotInfo") != "3")
                                                    if ((cDatabase.pGetParValue("CFGNotSync") == "1") ||
                                                            ((cDatabase.pGetParValue("CFGNotSync") == "2") &&
                                                             (cDatabase.iErrorCode > 0)) ||
                                                            sLogSQLFiles != null)
                                                    {
                                                        // The suffix "11" marks the LCE branch.
                                                        cDatabase.pWriteException(cDatabase.iErrorCode.ToString()+"  11");
                                                        SendEmailMsg(sLogSQLFiles);
                                                    }
                                                    
                                            }
                                        }
                                    }
                        }

                        if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                            Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                    }
                }

                // CNT section; each row is logged with CNTCLI and CNTCID.
                if (TRFDataSet.Tables.IndexOf("CNT") >= 0)
                {
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessContactos"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                        if (sErrMsg != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sErrMsg);
                        }
                    }

                    iLogOrder = cDatabase.iLogOrder;

                    foreach (DataRow dt in TRFDataSet.Tables["CNT"].Rows)
                    {
                        if (!bIsRetryingToPC)
                        {
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("InfMsg_ProcessCNTInfo"), dt["CNTCLI"], dt["CNTCID"]), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }
                        }

                        // Contact rows go through pToPCERP_IntegraCNT.
                        bToPC = pToPCERP_IntegraCNT(dt, out sErrMsg);

                        if (bToPC)
                        {
                            pReplaceStxByEtx(Int32.Parse(dt["FILEPOS"].ToString()), "CNT");
                        }
                        else
                        {
                            if (!bIsRetryingToPC)
                            {
                                DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'CNT'", "FDIdx", DataViewRowState.CurrentRows);
                                cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, cDatabase.pCreateTRFLine(fil, "A", "CNT", dt,
                                    1, false), ref sErrMsg);
                            }
                            else
                            {
                                    // Here the log-write check sits inside the retry branch only.
                                    // A failed pSetLogStatus in the first-run branch therefore
                                    // does not set CFGStopOnError in this section.
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);
                                    if (sErrMsg != "")
                                    {
                                        cDatabase.pSetParValue("CFGStopOnError", "1");
                                        cDatabase.pWriteException(sErrMsg);
                                    }
                            }

                            cDatabase.iErrorCode = 5;

                            if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                    {
                                        pToPCERP_UnloadAPI(out sErrMsg);
                                        return;
                                    }
                                    else
                                    {
                                        if (!bTestEmail)
                                        {
                                            if (cDatabase.pGetParValue("CFGNotActive") == "1" && !bMYMSS)
                                            {
                                                if (cDatabase.pGetParValue("CFGSendEmailWithLOGSQL") == "1")
                                                    sLogSQLFiles = Directory.GetFiles(
                                                                            sTerFolder
                                                                                + @"\ToPC", "LOGSQL*.*");
                                                if (cDatabase.pGetParValue("CFGNotInfo") != "3")
                                                    if ((cDatabase.pGetParValue("CFGNotSync") == "1") ||
                                                            ((cDatabase.pGetParValue("CFGNotSync") == "2") &&
                                                             (cDatabase.iErrorCode > 0)) ||
                                                            sLogSQLFiles != null)
                                                    {
                                                        // The suffix "10" marks the CNT branch.
                                                        cDatabase.pWriteException(cDatabase.iErrorCode.ToString()+"  10");
                                                        SendEmailMsg(sLogSQLFiles);
                                                    }
                                                   
                                            }
                                        }
                                    }
                        }

                        if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                            Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                    }
                }

                // Service section. Each SRV row is integrated together with its SEQ, SIT and SMT
                // rows, and those rows are passed to pReplaceStxByEtx together after success.
                if (TRFDataSet.Tables.IndexOf("SRV") >= 0)
                {
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessServices"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                        if (sErrMsg != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sErrMsg);
                        }
                    }

                    iLogOrder = cDatabase.iLogOrder;

                    // Declared outside the loop. If a child table is absent, its variable stays
                    // null for every row; when the table exists it is reassigned for each service.
                    DataRow[] dtSEQ = null, dtSIT = null, dtSMT = null;
                    foreach (DataRow dt in TRFDataSet.Tables["SRV"].Rows)
                    {
                        if (!bIsRetryingToPC)
                        {
                            // Only SRVNDC fills the format string; the explicit null supplies the
                            // second argument.
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("InfMsg_ProcessSerivInfo"), dt["SRVNDC"], null), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }
                        }

                        // The three filter templates are identical. Each links child rows to the
                        // service by the EXR, SER and NDC columns, with the table name as the
                        // column prefix, e.g. "SEQEXR = '…' AND SEQSER = '…' AND SEQNDC = '…'".
                        strSQL = "{0}EXR = '{1}' AND {0}SER = '{2}' AND {0}NDC = '{3}'";
                        strSQLL = "{0}EXR = '{1}' AND {0}SER = '{2}' AND {0}NDC = '{3}'";
                        strSQLLStat = "{0}EXR = '{1}' AND {0}SER = '{2}' AND {0}NDC = '{3}'";
                        // The DataSet's string indexer returns null for an absent table, so a
                        // missing SEQ, SIT or SMT table simply leaves its array null.
                        if (TRFDataSet.Tables["SEQ"] != null)
                            dtSEQ = TRFDataSet.Tables["SEQ"].Select(String.Format(strSQL, "SEQ", dt["SRVEXR"].ToString(), dt["SRVSER"].ToString(), dt["SRVNDC"].ToString()));

                        if (TRFDataSet.Tables["SIT"] != null)
                            dtSIT = TRFDataSet.Tables["SIT"].Select(String.Format(strSQLL, "SIT", dt["SRVEXR"].ToString(), dt["SRVSER"].ToString(), dt["SRVNDC"].ToString()));

                        if (TRFDataSet.Tables["SMT"] != null)
                            dtSMT = TRFDataSet.Tables["SMT"].Select(String.Format(strSQLLStat, "SMT", dt["SRVEXR"].ToString(), dt["SRVSER"].ToString()
                                                                    , dt["SRVNDC"].ToString()));

                        // SEQ and SIT go in already filtered to this service, but the whole SMT
                        // and SLN tables are passed. The filtered dtSMT is used only to decide
                        // which SMT rows to pass to pReplaceStxByEtx afterwards.
                        bToPC = pToPCERP_IntegraServicos(dt, dtSEQ, dtSIT, TRFDataSet.Tables["SMT"],TRFDataSet.Tables["SLN"], out sErrMsg);


                        if (bToPC)
                        {
                            // After success, the SRV row and then each matched SEQ, SIT and SMT
                            // row are passed to pReplaceStxByEtx under their own table names.
                            pReplaceStxByEtx(Int32.Parse(dt["FILEPOS"].ToString()), "SRV");

                            if (dtSEQ != null)
                            {
                                foreach (DataRow dtL in dtSEQ)
                                    pReplaceStxByEtx(Int32.Parse(dtL["FILEPOS"].ToString()), "SEQ");
                            }

                            if (dtSIT != null)
                            {
                                foreach (DataRow dtL in dtSIT)
                                    pReplaceStxByEtx(Int32.Parse(dtL["FILEPOS"].ToString()), "SIT");
                            }

                            if (dtSMT != null)
                            {
                                foreach (DataRow dtL in dtSMT)
                                    pReplaceStxByEtx(Int32.Parse(dtL["FILEPOS"].ToString()), "SMT");
                            }
                        }
                        else
                        {
                            // On failure only the SRV row is rebuilt for the log; its child rows
                            // are not added to the stored text.
                            if (!bIsRetryingToPC)
                            {
                                DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'SRV'", "FDIdx", DataViewRowState.CurrentRows);
                                cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, cDatabase.pCreateTRFLine(fil, "A", "SRV", dt,
                                    1, false), ref sErrMsg);
                            }
                            else
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }

                            // Failures in services, expenses, visits and agenda rows all use
                            // iErrorCode 7.
                            cDatabase.iErrorCode = 7;

                            if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                    {
                                        pToPCERP_UnloadAPI(out sErrMsg);
                                        return;
                                    }
                                    else
                                    {
                                        if (!bTestEmail)
                                        {
                                            if (cDatabase.pGetParValue("CFGNotActive") == "1" && !bMYMSS)
                                            {
                                                if (cDatabase.pGetParValue("CFGSendEmailWithLOGSQL") == "1")
                                                    sLogSQLFiles = Directory.GetFiles(
                                                                            sTerFolder
                                                                                + @"\ToPC", "LOGSQL*.*");
                                                if (cDatabase.pGetParValue("CFGNotInfo") != "3")
                                                    if ((cDatabase.pGetParValue("CFGNotSync") == "1") ||
                                                            ((cDatabase.pGetParValue("CFGNotSync") == "2") &&
                                                             (cDatabase.iErrorCode > 0)) ||
                                                            sLogSQLFiles != null)
                                                    {
                                                        // The suffix "9" marks the service branch.
                                                        cDatabase.pWriteException(cDatabase.iErrorCode.ToString()+"  9");
                                                        SendEmailMsg(sLogSQLFiles);
                                                    }
                                                   
                                            }
                                        }
                                    }
                        }
                        if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                            Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                    }
                }

                // Documents (DCC) and receipts (RCC) are integrated as one stream ordered by date
                // and time, so records from the two tables reach the ERP interleaved by their
                // timestamps.
                if (TRFDataSet.Tables.IndexOf("DCC") >= 0 || TRFDataSet.Tables.IndexOf("RCC") >= 0)
                {
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessDocsRecs"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                        if (sErrMsg != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sErrMsg);
                        }
                    }

                    iLogOrder = cDatabase.iLogOrder;

                    // DCC, when present, becomes the primary stream.
                    if (TRFDataSet.Tables.IndexOf("DCC") >= 0)
                    {
                        dtLines = TRFDataSet.Tables["DCC"];
                        sDocType = "DCC";
                    }

                    // RCC becomes the primary stream only when there is no DCC. When both exist,
                    // it becomes the secondary stream in dtPS.
                    if (TRFDataSet.Tables.IndexOf("RCC") >= 0 && dtLines == null)
                    {
                        dtLines = TRFDataSet.Tables["RCC"];
                        sDocType = "RCC";
                    }
                    else if (TRFDataSet.Tables.IndexOf("RCC") >= 0 && dtLines != null)
                    {
                        dtPS = TRFDataSet.Tables["RCC"];
                        sDocTypePS = "RCC";
                    }

                    // This only makes dtLine non-null so the loop is entered; the row actually
                    // integrated is chosen at the end of the merge step. A primary table with no
                    // rows makes this indexer throw, which reaches the catch block and sets
                    // iErrorCode 10.
                    dtLine = dtLines.Rows[iIdx];
                    sDocTypeCP = sDocType;

                    // Once set, dtLine is always a row, so the loop ends only through the two
                    // breaks below.
                    while (dtLine != null)
                    {
                        if (iIdx < dtLines.Rows.Count)
                        {
                            dtLineCC = dtLines.Rows[iIdx];
                            // Builds the sort key from the DTA text and sysLeft(HOR, 6). For
                            // example, DTA "11112222" with sysLeft giving "333444" yields
                            // 11112222333444. When the primary table is exhausted, the 14-nine
                            // value makes the other stream win every comparison.
                            iDtHor = Int64.Parse(dtLineCC[sDocType + "DTA"].ToString() + cStrings.sysLeft(dtLineCC[sDocType + "HOR"].ToString(), 6));
                        }
                        else
                        {
                            //Last record
                            iDtHor = 99999999999999;
                        }


                        if (dtPS != null)
                        {
                            if (iIdxCC < dtPS.Rows.Count)
                            {
                                dtCP = dtPS.Rows[iIdxCC];
                                // The secondary key is built the same way from the RCC row's DTA
                                // and HOR columns.
                                iDtHorCC = Int64.Parse(dtCP[sDocTypePS + "DTA"].ToString() + cStrings.sysLeft(dtCP[sDocTypePS + "HOR"].ToString(), 6));
                            }
                            else
                            {
                                //Last record
                                iDtHorCC = 99999999999999;
                            }
                        }

                        // Both streams are exhausted, so the merge is complete.
                        if ((dtPS != null) && (iIdx >= dtLines.Rows.Count) && (iIdxCC >= dtPS.Rows.Count))
                        {
                            //Last records
                            break;
                        }
                        else
                        {
                            // With no secondary table, its key is pinned to the 14-nine value so
                            // the primary row always wins. The loop stops as soon as the primary
                            // table runs out.
                            if (dtPS == null)
                            {
                                //Last records
                                iDtHorCC = 99999999999999;

                                if (iIdx >= dtLines.Rows.Count)
                                    break;
                            }
                        }


                        // The comparison is strict, so ties go to the secondary stream. With both
                        // keys at 11112222333444, the RCC row is integrated first and iIdxCC
                        // advances.
                        if (iDtHor < iDtHorCC)
                        {
                            dtLine = dtLineCC;
                            sDocTypeCP = sDocType;
                            iIdx++;
                        }
                        else
                        {
                            dtLine = dtCP;
                            sDocTypeCP = sDocTypePS;
                            iIdxCC++;
                        }

                        // Reset per document so that, when a child table is absent, rows selected
                        // for the previous document are not reused.
                        dtARTs = null;
                        dtCLs = null;
                        dtCPs = null;
                        dtDCTs = null;

                        // Document children are matched on EXR, TPD, SER and NDC. The child table
                        // name is sysLeft(sDocTypeCP, 1) followed by "CL" for lines or "CP" for
                        // the other child rows.
                        strSQL = "{0}EXR = '{1}' AND {0}TPD = '{2}' AND {0}SER = '{3}' AND {0}NDC = '{4}'";
                        if (TRFDataSet.Tables[cStrings.sysLeft(sDocTypeCP, 1) + "CL"] != null)
                            dtCLs = TRFDataSet.Tables[cStrings.sysLeft(sDocTypeCP, 1) + "CL"].Select(String.Format(strSQL,
                                                    cStrings.sysLeft(sDocTypeCP, 1) + "CL", dtLine[sDocTypeCP + "EXR"].ToString(),
                                                    dtLine[sDocTypeCP + "TPD"].ToString(), dtLine[sDocTypeCP + "SER"].ToString(),
                                                     dtLine[sDocTypeCP + "NDC"].ToString()));

                        if (TRFDataSet.Tables[cStrings.sysLeft(sDocTypeCP, 1) + "CP"] != null)
                            dtCPs = TRFDataSet.Tables[cStrings.sysLeft(sDocTypeCP, 1) + "CP"].Select(String.Format(strSQL,
                                                    cStrings.sysLeft(sDocTypeCP, 1) + "CP", dtLine[sDocTypeCP + "EXR"].ToString(),
                                                    dtLine[sDocTypeCP + "TPD"].ToString(), dtLine[sDocTypeCP + "SER"].ToString(),
                                                     dtLine[sDocTypeCP + "NDC"].ToString()));


                        // Looks up the ERP document definition for the document's TPD code; the
                        // result drives the skip below.
                        DataRow dtPSDoc = cDriver.pGetDocumentByMSSCode(dtLine[sDocTypeCP + "TPD"].ToString(), out sErrMsg);

                        // Unless CFGERPCode is "11", a document type with no definition is not
                        // integrated. Its rows are passed to pReplaceStxByEtx without any log
                        // entry. With "11", a null dtPSDoc is handed on to pToPCERP_IntegraDoc.
                        if (dtPSDoc == null && cDatabase.pGetParValue("CFGERPCode") != "11")
                        {
                            pReplaceStxByEtx(Int32.Parse(dtLine["FILEPOS"].ToString()), sDocTypeCP);

                            if (dtCLs != null)
                            {
                                foreach (DataRow dtL in dtCLs)
                                {
                                    // String.Replace derives the line table name from the
                                    // header's, e.g. "DCC" becomes "DCL" and "RCC" becomes "RCL".
                                    pReplaceStxByEtx(Int32.Parse(dtL["FILEPOS"].ToString()), sDocTypeCP.Replace("CC", "CL"));

                                    // Grandchild rows in DCT, DCG and RCI are matched per document
                                    // line, so LIN is added to the document key.
                                    strSQL = "{0}EXR = '{1}' AND {0}TPD = '{2}' AND {0}SER = '{3}' AND {0}NDC = '{4}' AND {0}LIN = '{5}'";
                                    if (TRFDataSet.Tables["DCT"] != null)
                                    {
                                        dtDCTs = TRFDataSet.Tables["DCT"].Select(String.Format(strSQL, "DCT",
                                            dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLEXR"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLTPD"].ToString(),
                                            dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLSER"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLNDC"].ToString(),
                                            dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLLIN"].ToString()));
                                        if (dtDCTs != null)
                                        {
                                            foreach (DataRow dtT in dtDCTs)
                                                pReplaceStxByEtx(Int32.Parse(dtT["FILEPOS"].ToString()), "DCT");
                                        }
                                    }

                                    if (TRFDataSet.Tables["DCG"] != null)
                                    {
                                        dtARTs = TRFDataSet.Tables["DCG"].Select(String.Format(strSQL, "DCG",
                                            dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLEXR"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLTPD"].ToString(),
                                            dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLSER"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLNDC"].ToString(),
                                            dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLLIN"].ToString()));
                                        if (dtARTs != null)
                                        {
                                            foreach (DataRow dtT in dtARTs)
                                                pReplaceStxByEtx(Int32.Parse(dtT["FILEPOS"].ToString()), "DCG");
                                        }
                                    }

                                    if (TRFDataSet.Tables["RCI"] != null)
                                    {
                                        // RCI matches reuse dtARTs, the array that held the DCG
                                        // matches a moment earlier.
                                        dtARTs = TRFDataSet.Tables["RCI"].Select(String.Format(strSQL, "RCI",
                                            dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLEXR"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLTPD"].ToString(),
                                            dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLSER"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLNDC"].ToString(),
                                            dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLLIN"].ToString()));
                                        if (dtARTs != null)
                                        {
                                            foreach (DataRow dtT in dtARTs)
                                                pReplaceStxByEtx(Int32.Parse(dtT["FILEPOS"].ToString()), "RCI");
                                        }
                                    }
                                }

                                // The CP rows are handled inside the dtCLs check, so they reach
                                // pReplaceStxByEtx only when the line table exists.
                                if (dtCPs != null)
                                {
                                    foreach (DataRow dtL in dtCPs)
                                        pReplaceStxByEtx(Int32.Parse(dtL["FILEPOS"].ToString()), sDocTypeCP.Replace("CC", "CP"));
                                }
                            }
                        }
                        else
                        {
                            if (!bIsRetryingToPC)
                            {
                                // Besides the formatted message, the document's EXR, TPD, SER and
                                // NDC go to pAddLog as separate values; NDC is converted with
                                // cConversions.sysStringToInt.
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("InfMsg_ProcessDocRecInfo"), dtLine[sDocTypeCP + "EXR"].ToString(), dtLine[sDocTypeCP + "TPD"].ToString(),
                                dtLine[sDocTypeCP + "SER"].ToString(), dtLine[sDocTypeCP + "NDC"].ToString()
                                ), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg, dtLine[sDocTypeCP + "EXR"].ToString(), dtLine[sDocTypeCP + "TPD"].ToString(),
                                dtLine[sDocTypeCP + "SER"].ToString(), cConversions.sysStringToInt(dtLine[sDocTypeCP + "NDC"].ToString()));

                                if (sErrMsg != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sErrMsg);
                                }
                            }

                            // A document counts as having no lines both when the line table is
                            // absent and when no line matched.
                            bool bEmpty = false;
                            if (dtCLs == null) bEmpty = true;
                            else if (dtCLs.Length == 0) bEmpty = true;

                            // Only documents whose ANU column is "N" are checked. The detail
                            // logged is whatever sErrMsg holds from pGetDocumentByMSSCode or the
                            // log write before it.
                            if (bEmpty && dtLine[sDocTypeCP + "ANU"].ToString() == "N")
                            {
                                if (!bIsRetryingToPC)
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_DocNoLines"), sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);
                                else
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", GetResourceString("ErrMsg_DocNoLines") + " " + sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                                if (sErrMsg != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sErrMsg);
                                }

                                // Code 12 does not skip the document. Unless the pass stops here,
                                // the document still goes through the integration below, which
                                // then replaces 12 with 0 or 6.
                                cDatabase.iErrorCode = 12;

                                if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                {
                                    pToPCERP_UnloadAPI(out sErrMsg);
                                    return;
                                }
                            }

                            // ACL holds several values separated by cStrings.sMSSSEPACL. The value
                            // checked is taken at position 28 for DCC and position 2 for RCC, and
                            // "S" sets bIVACaixa.
                            string strACL = dtLine[sDocTypeCP + "ACL"].ToString();
                            bool bIVACaixa = false;
                            if (sDocTypeCP == "DCC")
                                bIVACaixa = cStrings.sysExtractString(strACL, 28, cStrings.sMSSSEPACL) == "S";
                            else if (sDocTypeCP == "RCC")
                                bIVACaixa = cStrings.sysExtractString(strACL, 2, cStrings.sMSSSEPACL) == "S";

                            // For CFGERPCode "1" or "4", a document flagged by bIVACaixa is not
                            // sent to the ERP. It is treated as a failure carrying the message
                            // below.
                            if (((cDatabase.pGetParValue("CFGERPCode") == "1") ||
                                (cDatabase.pGetParValue("CFGERPCode") == "4")) && bIVACaixa)
                            {
                                // The text tells the user that the document was made under the
                                // cash-VAT ("IVA de caixa") scheme and that the driver does not
                                // support it; it becomes the detail of the failure entry.
                                sErrMsg = "O documento que está a ser integrado foi feito em regime de IVA de caixa, funcionalidade que ainda não está implementada no driver.";
                                bToPC = false;
                            }
                            else
                                bToPC = pToPCERP_IntegraDoc(dtPSDoc, dtLine, dtCLs, TRFDataSet.Tables["DCT"], TRFDataSet.Tables["DCG"], dtCPs, TRFDataSet.Tables["RCI"], out sErrMsg);

                            // Besides the header, line and CP child rows, pToPCERP_IntegraDoc
                            // receives the full DCT, DCG and RCI tables and filters them itself.
                            if (bToPC)
                            {
                                // Clears any code left by an earlier failure, including a 12 set
                                // above for this same document. For example, a client failure sets
                                // 5, and a later successful document brings the pass back to 0.
                                cDatabase.iErrorCode = 0;
                                pReplaceStxByEtx(Int32.Parse(dtLine["FILEPOS"].ToString()), sDocTypeCP);
                                if (dtCLs != null)
                                {
                                    foreach (DataRow dtL in dtCLs)
                                    {
                                        // On success, every line and each of its DCT, DCG and RCI
                                        // rows is passed to pReplaceStxByEtx, matching the way
                                        // skipped documents are handled.
                                        pReplaceStxByEtx(Int32.Parse(dtL["FILEPOS"].ToString()), sDocTypeCP.Replace("CC", "CL"));

                                        strSQL = "{0}EXR = '{1}' AND {0}TPD = '{2}' AND {0}SER = '{3}' AND {0}NDC = '{4}' AND {0}LIN = '{5}'";
                                        if (TRFDataSet.Tables["DCT"] != null)
                                        {
                                            dtDCTs = TRFDataSet.Tables["DCT"].Select(String.Format(strSQL, "DCT",
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLEXR"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLTPD"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLSER"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLNDC"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLLIN"].ToString()));
                                            if (dtDCTs != null)
                                            {
                                                foreach (DataRow dtT in dtDCTs)
                                                    pReplaceStxByEtx(Int32.Parse(dtT["FILEPOS"].ToString()), "DCT");
                                            }
                                        }

                                        if (TRFDataSet.Tables["DCG"] != null)
                                        {
                                            dtARTs = TRFDataSet.Tables["DCG"].Select(String.Format(strSQL, "DCG",
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLEXR"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLTPD"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLSER"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLNDC"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLLIN"].ToString()));
                                            if (dtARTs != null)
                                            {
                                                foreach (DataRow dtT in dtARTs)
                                                    pReplaceStxByEtx(Int32.Parse(dtT["FILEPOS"].ToString()), "DCG");
                                            }
                                        }

                                        if (TRFDataSet.Tables["RCI"] != null)
                                        {
                                            dtARTs = TRFDataSet.Tables["RCI"].Select(String.Format(strSQL, "RCI",
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLEXR"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLTPD"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLSER"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLNDC"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLLIN"].ToString()));
                                            if (dtARTs != null)
                                            {
                                                foreach (DataRow dtT in dtARTs)
                                                    pReplaceStxByEtx(Int32.Parse(dtT["FILEPOS"].ToString()), "RCI");
                                            }
                                        }
                                    }

                                    if (dtCPs != null)
                                    {
                                        foreach (DataRow dtL in dtCPs)
                                            pReplaceStxByEtx(Int32.Parse(dtL["FILEPOS"].ToString()), sDocTypeCP.Replace("CC", "CP"));
                                    }
                                }
                            }
                            else
                            {
                                // The stored text holds the header line, then each document line
                                // followed by its DCT, DCG and RCI lines, then the CP lines,
                                // separated by "\r\n", all written with one pSetLogStatus call.
                                if (!bIsRetryingToPC)
                                {
                                    string sTRFLines = "";
                                    // cStrings.sysQuotedStr builds the quoted table name for the
                                    // filter, because the table name here comes from the merged
                                    // row's type rather than from a fixed literal.
                                    DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = " + cStrings.sysQuotedStr(sDocTypeCP), "FDIdx", DataViewRowState.CurrentRows);
                                    DataView fill = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = " + cStrings.sysQuotedStr(cStrings.sysLeft(sDocTypeCP, 1) + "CL"), "FDIdx", DataViewRowState.CurrentRows);
                                    sTRFLines += cDatabase.pCreateTRFLine(fil, "A", sDocTypeCP, dtLine, 1, false) + "\r\n";
                                    if (dtCLs != null)
                                    {
                                    foreach (DataRow dtL in dtCLs)
                                    {
                                        sTRFLines += cDatabase.pCreateTRFLine(fill, "A", cStrings.sysLeft(sDocTypeCP, 1) + "CL", dtL, 1, false) + "\r\n";

                                        strSQL = "{0}EXR = '{1}' AND {0}TPD = '{2}' AND {0}SER = '{3}' AND {0}NDC = '{4}' AND {0}LIN = '{5}'";
                                        if (TRFDataSet.Tables["DCT"] != null)
                                        {
                                            dtDCTs = TRFDataSet.Tables["DCT"].Select(String.Format(strSQL, "DCT",
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLEXR"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLTPD"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLSER"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLNDC"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLLIN"].ToString()));
                                            if (dtDCTs != null)
                                            {
                                                DataView filD = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'DCT'", "FDIdx", DataViewRowState.CurrentRows);
                                                foreach (DataRow dtO in dtDCTs)
                                                    sTRFLines += cDatabase.pCreateTRFLine(filD, "A", "DCT", dtO, 1, false) + "\r\n";
                                            }
                                        }

                                        if (TRFDataSet.Tables["DCG"] != null)
                                        {
                                            dtARTs = TRFDataSet.Tables["DCG"].Select(String.Format(strSQL, "DCG",
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLEXR"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLTPD"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLSER"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLNDC"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLLIN"].ToString()));
                                            if (dtARTs != null)
                                            {
                                                DataView filD = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'DCG'", "FDIdx", DataViewRowState.CurrentRows);
                                                foreach (DataRow dtA in dtARTs)
                                                    sTRFLines += cDatabase.pCreateTRFLine(filD, "A", "DCG", dtA, 1, false) + "\r\n";
                                            }
                                        }

                                        if (TRFDataSet.Tables["RCI"] != null)
                                        {
                                            // Unlike the success path, RCI matches here go to
                                            // their own dtRCIs array.
                                            dtRCIs = TRFDataSet.Tables["RCI"].Select(String.Format(strSQL, "RCI",
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLEXR"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLTPD"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLSER"].ToString(), dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLNDC"].ToString(),
                                                dtL[cStrings.sysLeft(sDocTypeCP, 1) + "CLLIN"].ToString()));
                                            if (dtRCIs != null)
                                            {
                                                DataView filD = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'RCI'", "FDIdx", DataViewRowState.CurrentRows);
                                                foreach (DataRow dtR in dtRCIs)
                                                {
                                                    sTRFLines += cDatabase.pCreateTRFLine(filD, "A", "RCI", dtR, 1, false) + "\r\n";
                                                }
                                            }
                                        }
                                    }
                                    }
                                    if (dtCPs != null)
                                    {
                                        DataView filC = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = " + cStrings.sysQuotedStr(cStrings.sysLeft(sDocTypeCP, 1) + "CP"), "FDIdx", DataViewRowState.CurrentRows);
                                        foreach (DataRow dtCPR in dtCPs)
                                        {
                                            sTRFLines += cDatabase.pCreateTRFLine(filC, "A", cStrings.sysLeft(sDocTypeCP, 1) + "CP", dtCPR, 1, false) + "\r\n";
                                        }
                                    }

                                    cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, sTRFLines, ref sErrMsg);
                                }
                                else
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                                if (sErrMsg != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sErrMsg);
                                }

                                // Failures in the document stream use iErrorCode 6.
                                cDatabase.iErrorCode = 6;

                                if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                {
                                    pToPCERP_UnloadAPI(out sErrMsg);
                                    return;
                                }
                                else
                                {
                                    if (!bTestEmail)
                                    {
                                        if (cDatabase.pGetParValue("CFGNotActive") == "1" && !bMYMSS)
                                        {
                                            if (cDatabase.pGetParValue("CFGSendEmailWithLOGSQL") == "1")
                                                sLogSQLFiles = Directory.GetFiles(
                                                                        sTerFolder
                                                                            + @"\ToPC", "LOGSQL*.*");
                                            if (cDatabase.pGetParValue("CFGNotInfo") != "3")
                                                if ((cDatabase.pGetParValue("CFGNotSync") == "1") ||
                                                        ((cDatabase.pGetParValue("CFGNotSync") == "2") &&
                                                         (cDatabase.iErrorCode > 0)) ||
                                                        sLogSQLFiles != null)
                                                {
                                                    // The suffix "8" marks the document branch.
                                                    cDatabase.pWriteException(cDatabase.iErrorCode.ToString() + " 8");
                                                    SendEmailMsg(sLogSQLFiles);
                                                }
                                                
                                        }
                                    }
                                }
                            }
                            // The pause also follows documents skipped for an unknown type,
                            // because it sits outside the success and failure branches.
                            if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                                Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                        }

                    }
                }

                // Expense section; each row is logged with DPSTDP and DPSNUM and integrated
                // through pToPCERP_IntegraDespesa.
                if (TRFDataSet.Tables.IndexOf("DPS") >= 0)
                {
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessExpenses"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                        if (sErrMsg != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sErrMsg);
                        }
                    }

                    iLogOrder = cDatabase.iLogOrder;

                    foreach (DataRow dt in TRFDataSet.Tables["DPS"].Rows)
                    {
                        if (!bIsRetryingToPC)
                        {
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("InfMsg_ProcessDespInfo"), dt["DPSTDP"], dt["DPSNUM"]), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }
                        }

                        bToPC = pToPCERP_IntegraDespesa(dt, out sErrMsg);

                        if (bToPC)
                        {
                            pReplaceStxByEtx(Int32.Parse(dt["FILEPOS"].ToString()), "DPS");
                        }
                        else
                        {
                            if (!bIsRetryingToPC)
                            {
                                DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'DPS'", "FDIdx", DataViewRowState.CurrentRows);
                                cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, cDatabase.pCreateTRFLine(fil, "A", "DPS", dt,
                                    1, false), ref sErrMsg);
                            }
                            else
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);


                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }

                            cDatabase.iErrorCode = 7;

                            if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                    {
                                        pToPCERP_UnloadAPI(out sErrMsg);
                                        return;
                                    }
                                    else
                                    {
                                        if (!bTestEmail)
                                        {
                                            if (cDatabase.pGetParValue("CFGNotActive") == "1" && !bMYMSS)
                                            {
                                                if (cDatabase.pGetParValue("CFGSendEmailWithLOGSQL") == "1")
                                                    sLogSQLFiles = Directory.GetFiles(
                                                                            sTerFolder
                                                                                + @"\ToPC", "LOGSQL*.*");
                                                if (cDatabase.pGetParValue("CFGNotInfo") != "3")
                                                    if ((cDatabase.pGetParValue("CFGNotSync") == "1") ||
                                                            ((cDatabase.pGetParValue("CFGNotSync") == "2") &&
                                                             (cDatabase.iErrorCode > 0)) ||
                                                            sLogSQLFiles != null)
                                                    {
                                                        // The suffix "7" marks the expense branch.
                                                        cDatabase.pWriteException(cDatabase.iErrorCode.ToString()+"  7");
                                                        SendEmailMsg(sLogSQLFiles);
                                                    }
                                                    
                                            }
                                        }
                                    }
                        }

                        if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                            Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                    }
                }

                // Names the visit table being processed ("VIS" or "RTV"), which is passed to
                // pToPCERP_IntegraVisita so one method handles both layouts.
                String sDBVis = "";

                // With CFGERPCode "11", both VIS and RTV are processed, in that order. Any other
                // code processes only RTV, in the branch further down.
                if (cDatabase.pGetParValue("CFGERPCode") == "11")
                {
                    if (TRFDataSet.Tables.IndexOf("VIS") >= 0)
                    {
                        sDBVis = "VIS";
                        if (!bIsRetryingToPC)
                        {
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessVisits"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }
                        }

                        iLogOrder = cDatabase.iLogOrder;

                        foreach (DataRow dt in TRFDataSet.Tables["VIS"].Rows)
                        {
                            if (!bIsRetryingToPC)
                            {
                                // VIS rows are logged with VISTIP and VISDTI; RTV rows with RTVTPV
                                // and RTVDTV, through the same format string.
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("InfMsg_ProcessVisitInfo"), dt["VISTIP"], dt["VISDTI"]), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                                if (sErrMsg != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sErrMsg);
                                }
                            }

                            bToPC = pToPCERP_IntegraVisita(dt, sDBVis, out sErrMsg);

                            if (bToPC)
                            {
                                pReplaceStxByEtx(Int32.Parse(dt["FILEPOS"].ToString()), "VIS");
                            }
                            else
                            {
                                if (!bIsRetryingToPC)
                                {
                                    DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'VIS'", "FDIdx", DataViewRowState.CurrentRows);
                                    cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, cDatabase.pCreateTRFLine(fil, "A", "VIS", dt,
                                        1, false), ref sErrMsg);
                                }
                                else
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);


                                if (sErrMsg != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sErrMsg);
                                }

                                cDatabase.iErrorCode = 7;

                                if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                {
                                    pToPCERP_UnloadAPI(out sErrMsg);
                                    return;
                                }
                                else
                                {
                                    if (!bTestEmail)
                                    {
                                        if (cDatabase.pGetParValue("CFGNotActive") == "1" && !bMYMSS)
                                        {
                                            if (cDatabase.pGetParValue("CFGSendEmailWithLOGSQL") == "1")
                                                sLogSQLFiles = Directory.GetFiles(
                                                                        sTerFolder
                                                                            + @"\ToPC", "LOGSQL*.*");
                                            if (cDatabase.pGetParValue("CFGNotInfo") != "3")
                                                if ((cDatabase.pGetParValue("CFGNotSync") == "1") ||
                                                        ((cDatabase.pGetParValue("CFGNotSync") == "2") &&
                                                         (cDatabase.iErrorCode > 0)) ||
                                                        sLogSQLFiles != null)
                                                {
                                                    // The suffixes "6" (VIS) and "5" (RTV) separate the
                                                    // two visit branches of the "11" path.
                                                    cDatabase.pWriteException(cDatabase.iErrorCode.ToString() + "  6");
                                                    SendEmailMsg(sLogSQLFiles);
                                                }
                                        }
                                    }
                                }
                            }

                            if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                                Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                        }
                    }

                    if (TRFDataSet.Tables.IndexOf("RTV") >= 0)
                    {
                        // Switched before the RTV loop so that pToPCERP_IntegraVisita reads RTV
                        // columns for these rows.
                        sDBVis = "RTV";
                        if (!bIsRetryingToPC)
                        {
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessVisits"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }
                        }

                        iLogOrder = cDatabase.iLogOrder;

                        foreach (DataRow dt in TRFDataSet.Tables["RTV"].Rows)
                        {
                            if (!bIsRetryingToPC)
                            {
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("InfMsg_ProcessVisitInfo"), dt["RTVTPV"], dt["RTVDTV"]), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                                if (sErrMsg != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sErrMsg);
                                }
                            }

                            bToPC = pToPCERP_IntegraVisita(dt, sDBVis, out sErrMsg);

                            if (bToPC)
                            {
                                pReplaceStxByEtx(Int32.Parse(dt["FILEPOS"].ToString()), "RTV");
                            }
                            else
                            {
                                if (!bIsRetryingToPC)
                                {
                                    DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'RTV'", "FDIdx", DataViewRowState.CurrentRows);
                                    cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, cDatabase.pCreateTRFLine(fil, "A", "RTV", dt,
                                        1, false), ref sErrMsg);
                                }
                                else
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);


                                if (sErrMsg != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sErrMsg);
                                }

                                cDatabase.iErrorCode = 7;

                                if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                {
                                    pToPCERP_UnloadAPI(out sErrMsg);
                                    return;
                                }
                                else
                                {
                                    if (!bTestEmail)
                                    {
                                        if (cDatabase.pGetParValue("CFGNotActive") == "1" && !bMYMSS)
                                        {
                                            if (cDatabase.pGetParValue("CFGSendEmailWithLOGSQL") == "1")
                                                sLogSQLFiles = Directory.GetFiles(
                                                                        sTerFolder
                                                                            + @"\ToPC", "LOGSQL*.*");
                                            if (cDatabase.pGetParValue("CFGNotInfo") != "3")
                                                if ((cDatabase.pGetParValue("CFGNotSync") == "1") ||
                                                        ((cDatabase.pGetParValue("CFGNotSync") == "2") &&
                                                         (cDatabase.iErrorCode > 0)) ||
                                                        sLogSQLFiles != null)
                                                {
                                                    cDatabase.pWriteException(cDatabase.iErrorCode.ToString() + "  5");
                                                    SendEmailMsg(sLogSQLFiles);
                                                }
                                        }
                                    }
                                }
                            }

                            if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                                Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                        }
                    }
                }
                else
                {
                    // Visit handling for any CFGERPCode other than "11", covering RTV only.
                    if (TRFDataSet.Tables.IndexOf("RTV") >= 0)
                    {
                        sDBVis = "RTV";
                        if (!bIsRetryingToPC)
                        {
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessVisits"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }
                        }

                        iLogOrder = cDatabase.iLogOrder;

                        foreach (DataRow dt in TRFDataSet.Tables["RTV"].Rows)
                        {
                            if (!bIsRetryingToPC)
                            {
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("InfMsg_ProcessVisitInfo"), dt["RTVTPV"], dt["RTVDTV"]), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                                if (sErrMsg != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sErrMsg);
                                }
                            }

                            bToPC = pToPCERP_IntegraVisita(dt, sDBVis, out sErrMsg);

                            if (bToPC)
                            {
                                pReplaceStxByEtx(Int32.Parse(dt["FILEPOS"].ToString()), "RTV");
                            }
                            else
                            {
                                if (!bIsRetryingToPC)
                                {
                                    DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'RTV'", "FDIdx", DataViewRowState.CurrentRows);
                                    cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, cDatabase.pCreateTRFLine(fil, "A", "RTV", dt,
                                        1, false), ref sErrMsg);
                                }
                                else
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);


                                if (sErrMsg != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sErrMsg);
                                }

                                cDatabase.iErrorCode = 7;

                                // This branch has no notification step. A failure that does not
                                // stop the pass moves straight on to the next RTV row.
                                if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                {
                                    pToPCERP_UnloadAPI(out sErrMsg);
                                    return;
                                }
            
                            }

                            if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                                Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                        }
                    }
                }
                
                // Agenda section; unlike the others, it writes no per-row informational entry
                // before each integration.
                if (TRFDataSet.Tables.IndexOf("AGD") >= 0)
                {
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ProcessSchedule"), "", "", cDatabase.LogStatus.Info, iLogOrder, cDatabase.iLogType, ref sErrMsg);

                        if (sErrMsg != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sErrMsg);
                        }
                    }

                    iLogOrder = cDatabase.iLogOrder;

                    foreach (DataRow dt in TRFDataSet.Tables["AGD"].Rows)
                    {

                        // Agenda rows go through pToPCERP_IntegraAgenda; a failure sets iErrorCode
                        // 7 like the service and expense sections.
                        bToPC = pToPCERP_IntegraAgenda(dt, out sErrMsg);

                        if (bToPC)
                        {
                            pReplaceStxByEtx(Int32.Parse(dt["FILEPOS"].ToString()), "AGD");
                        }
                        else
                        {
                            if (!bIsRetryingToPC)
                            {
                                DataView fil = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'AGD'", "FDIdx", DataViewRowState.CurrentRows);
                                cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, sErrMsg, cDatabase.pCreateTRFLine(fil, "A", "AGD", dt,
                                    1, false), ref sErrMsg);
                            }
                            else
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sErrMsg, "", cDatabase.LogStatus.Error, iLogOrder, cDatabase.iLogType, ref sErrMsg);


                            if (sErrMsg != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sErrMsg);
                            }

                            cDatabase.iErrorCode = 7;

                            if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                    {
                                        pToPCERP_UnloadAPI(out sErrMsg);
                                        return;
                                    }
                                    else
                                    {
                                        if (!bTestEmail)
                                        {
                                            if (cDatabase.pGetParValue("CFGNotActive") == "1" && !bMYMSS)
                                            {
                                                if (cDatabase.pGetParValue("CFGSendEmailWithLOGSQL") == "1")
                                                    sLogSQLFiles = Directory.GetFiles(
                                                                            sTerFolder
                                                                                + @"\ToPC", "LOGSQL*.*");
                                                if (cDatabase.pGetParValue("CFGNotInfo") != "3")
                                                    if ((cDatabase.pGetParValue("CFGNotSync") == "1") ||
                                                            ((cDatabase.pGetParValue("CFGNotSync") == "2") &&
                                                             (cDatabase.iErrorCode > 0)) ||
                                                            sLogSQLFiles != null)
                                                    {
                                                        // The suffix "4" marks the agenda branch.
                                                        cDatabase.pWriteException(cDatabase.iErrorCode.ToString()+"  4");
                                                        SendEmailMsg(sLogSQLFiles);
                                                    }
                                            }
                                        }
                                    }
                        }

                        if (Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")) > 0)
                            Thread.Sleep(Int32.Parse(cDatabase.pGetParValue("CFGTimeWaitToPC")));
                    }
                }

               
            }
            catch (Exception ex)
            {
                // Any exception ends the whole pass, including a parse failure of FILEPOS or
                // CFGTimeWaitToPC and a failed Select. The message is stored on the log with no
                // record text, and iErrorCode becomes 10.
                cDriver.pSetLogStatus(sLogStamp, cDatabase.LogStatus.Error, ex.Message, "", ref sErrMsg);
                cDatabase.iErrorCode = 10;

                if (sErrMsg != "")
                {
                    cDatabase.pSetParValue("CFGStopOnError", "1");
                    cDatabase.pWriteException(sErrMsg);
                }
            }
            finally
            {
                // Runs on every exit, both the early returns and the normal end. On paths that
                // already unloaded before returning, pToPCERP_UnloadAPI is called a second time
                // here.
                pToPCERP_UnloadAPI(out sErrMsg);
            }
            
    
        }
        
        
    }
}
