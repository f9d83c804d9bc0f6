/*
 * Loads the transferred table data into a database and shuts the program down afterwards.
 * RunToPcBdsql opens either the ERP connection (ERP codes 3, 8 or 11, unless bLoadAfterERP is set)
 * or the standard connection and starts one transaction. It then builds one INSERT per row of
 * every TRFDataSet table from the matching dtFieldsDefs rows and commits. On success it deletes
 * _TRF_B_A.TXT and the working SDF file; on any failure it rolls back and sets iErrorCode.
 * pEndProcess closes every connection, may send the notification email, writes the closing log
 * entries, leaves the critical section and exits with iErrorCode. In MyMSS mode it runs
 * pStartProcess once more before exiting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static MSSDatabase.cDatabase;
using static MSSDefinitions.cDefinitions;
using static MSSDriver.cDriver;
using static MSSDUtils.cConversions;
using static MSSDUtils.cStrings;
using static System.Environment;
using static System.IO.Path;
using static MSSDatabase.cDatabase.LogStatus;
using System.Data;

namespace ToPC
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shutdown runs in a fixed order. The databases are closed and the email is decided first,
        /// then the ERP and standard connections are dropped and the retry or end log entries are
        /// written. The critical section passed in is released next, and the driver database is
        /// closed last, just before the process exits.
        /// </summary>
        void pEndProcess(int iPointerCriticalSection)
        {
            string sER = "";
            string[] sLogSQLFiles = null;

            if (Def_Database.bConnected)
                Def_Database.CloseDatabase();

            if (Trf_Database.bConnected)
                Trf_Database.CloseDatabase();

            if (bMYMSS)
            {
                if (TrfToPCMyMSS_Database.bConnected)
                    TrfToPCMyMSS_Database.CloseDatabase();
            }

            if (!bTestEmail)
            {
                // The notification email is considered only when CFGNotActive is "1", outside
                // MyMSS mode, and never in test-email mode.
                if ((pGetParValue("CFGNotActive") == "1") && !bMYMSS)
                {
                    // LOGSQL files are collected only when CFGSendEmailWithLOGSQL is "1" and a
                    // terminal folder is known. Otherwise sLogSQLFiles stays null.
                    if ((pGetParValue("CFGSendEmailWithLOGSQL") == "1") && (sTerFolder != null))
                        sLogSQLFiles = Directory.GetFiles(sTerFolder + "\\ToPC", "LOGSQL*.*");

                    // && binds tighter than ||, so an email goes out when CFGNotSync is "1", or
                    // when it is "2" and iErrorCode > 0, or when any LOGSQL file exists.
                    // CFGNotInfo "3" suppresses all of these. Example: NotSync "2", iErrorCode 0
                    // and no LOGSQL files sends nothing; the same with iErrorCode 8 sends the
                    // email.
                    if (pGetParValue("CFGNotInfo") != "3")
                        if ((pGetParValue("CFGNotSync") == "1") ||
                            (pGetParValue("CFGNotSync") == "2") && (iErrorCode > 0) || ((sLogSQLFiles != null) && (sLogSQLFiles.Length > 0)))
                            SendEmailMsg(sLogSQLFiles);
                }
            }

            // Either an OLE DB handle or an ODBC handle counts as an open connection. Any
            // disconnect error lands in sER but is not acted on here.
            if ((MSSDatabase.cDatabase.ERP_OleDBDatabase != null) || (MSSDatabase.cDatabase.ERP_OdbcDatabase != null))
                MSSDatabase.cDatabase.ERP_Disconnect(ref sER);

            if ((MSSDatabase.cDatabase.STD_OleDBDatabase != null) || (MSSDatabase.cDatabase.STD_OdbcDatabase != null))
                MSSDatabase.cDatabase.STD_Disconnect(ref sER);

            // A successful retry logs a RETRY_TOPC "OK" entry instead of the normal
            // end-of-transfer message written below.
            if ((iErrorCode == 0) && bIsRetryingToPC)
            {
                pAddLog(iSyncTerminal, sLogStamp, "RETRY_TOPC", "OK", "", LogStatus.Done, 0, iLogType, ref sER);
                if (sER != "") pWriteException(sER);
            }

            // The critical section is released after the connections are closed but before the
            // end-of-run log entry and the driver database close.
            MyLeaveCriticalSection(iPointerCriticalSection);

            if (!bIsRetryingToPC && !bTestEmail)
            {
                pAddLog(iSyncTerminal, sLogStamp, string.Format(GetResourceString("InfMsg_ToPCEnd"), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()), "", "", LogStatus.Done, 0, iLogType, ref sER);
                if (sER != "") pWriteException(sER);
                // The salesman log stamp is marked done only when no error code was set during the
                // run.
                if (iErrorCode == 0) pSetSalesmanLogStatus(sLogStamp, LogStatus.Done, ref sER);
            }

            Drv_Database.CloseDatabase();

            // MyMSS mode sets bToPCMyMSSERP and runs pStartProcess again inside this call, before
            // the exit below is reached.
            if (bMYMSS)
            {
                bToPCMyMSSERP = true;
                pStartProcess();
            }

            // The exit code is iErrorCode. From RunToPcBdsql this is 0 on success, 8 when a
            // connection could not be opened, or 11 when anything in its try block threw.
            Environment.Exit(iErrorCode);
        }

        /// <summary>
        /// Two-digit codes are mapped to 1-based indexes into aLanguagesPrefixes. Any other value
        /// is used unchanged, so it must parse as an int between 1 and the array length, or
        /// int.Parse or the indexing throws. Example: "07" becomes "2", which selects
        /// aLanguagesPrefixes[1] and the file LanguageResources.&lt;prefix&gt;.xaml.
        /// </summary>
        private void pSelectLanguage(string sLanguage)
        {
            switch (sLanguage)
            {
                case "14": sLanguage = "1"; break;
                case "07": sLanguage = "2"; break;
                case "03": sLanguage = "3"; break;
                case "05": sLanguage = "4"; break;
            }

            // The search runs over a snapshot list, while the remove and add below act on the live
            // MergedDictionaries collection.
            var currentDictionaryList = new List<ResourceDictionary>();
            foreach (ResourceDictionary dictionary in App.Current.Resources.MergedDictionaries)
            {
                currentDictionaryList.Add(dictionary);
            }

            string requestedLanguage = string.Format("LanguageResources.{0}.xaml", MSSDriver.cDriver.aLanguagesPrefixes[int.Parse(sLanguage) - 1]);

            // The match is a substring test on each dictionary's source path, and the first hit
            // wins.
            var resourceDictionary =
                currentDictionaryList.FirstOrDefault(d => d.Source.OriginalString.IndexOf(requestedLanguage) >= 0);

            // When no language-specific dictionary is merged, the default LanguageResources.xaml
            // is used instead.
            if (resourceDictionary == null)
            {
                requestedLanguage = "LanguageResources.xaml";
                resourceDictionary =
                currentDictionaryList.FirstOrDefault(d => d.Source.OriginalString.IndexOf(requestedLanguage) >= 0);
            }

            // Removing and re-adding moves the dictionary to the end of MergedDictionaries. WPF
            // searches merged dictionaries from last to first, so its strings now take precedence
            // over every other merged language file.
            if (resourceDictionary != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        /// <summary>
        /// Marks one transferred record. With the transfer database open, RowID iPosition of
        /// MS&lt;table&gt; gets &lt;table&gt;ST3 = 'I'. Example: "DCC" and 5 give UPDATE MSDCC SET
        /// DCCST3 = 'I' WHERE RowID = 5. Without it, iPosition is a character offset into
        /// _TRF_B_A.TXT and the character there is overwritten with sMSSSOH.
        /// </summary>
        private void pReplaceStxByEtx(int iPosition, string sTableName)
        {
            if (Trf_Database.bConnected)
            {
                Trf_Database.ExecuteNonQuery("UPDATE MS" + sTableName + " SET " + sTableName + "ST3 = 'I' WHERE RowID = " + iPosition);
            }
            else
            {
                // The file is read and written with the ANSI code page of the "pt" culture, so
                // characters outside ASCII round-trip with the same bytes. A byte order mark, if
                // present, overrides the encoding on read.
                CultureInfo ciSistema = CultureInfo.GetCultureInfo("pt");
                string sTRF = sTerFolder + "\\ToPC\\_TRF_B_A.TXT";

                StreamReader stReader = new StreamReader(sTRF, Encoding.GetEncoding(ciSistema.TextInfo.ANSICodePage), true);
                string sTmp = stReader.ReadToEnd();
                stReader.Close();
                stReader.Dispose();
                // iPosition must be less than the file's character length, or Remove throws
                // ArgumentOutOfRangeException and the file is left untouched.
                sTmp = sTmp.Remove(iPosition, 1);
                sTmp = sTmp.Insert(iPosition, MSSDUtils.cStrings.sMSSSOH.ToString());
                // append is false, so the whole file is rewritten with the single changed
                // character.
                StreamWriter stWriter = new StreamWriter(sTRF, false, Encoding.GetEncoding(ciSistema.TextInfo.ANSICodePage));
                stWriter.Write(sTmp);
                stWriter.Flush();
                stWriter.Close();
                stWriter.Dispose();
            }
        }

        Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly MyAssembly;
            string sPath = "";

            string[] sDLLName = args.Name.Split(',');
            string mainName = sDLLName[0];
            // The third comma-separated part is the culture, so args.Name must be a full display
            // name with at least three parts.
            string mainLanguage = sDLLName[2];

            // Satellite ".resources" assemblies for a specific culture are declined at once. Only
            // culture-neutral ones go on to the path lookup.
            if ((mainName.EndsWith(".resources")) && (!mainLanguage.EndsWith("neutral")))
                return null;

            if (mainName.IndexOf("Eticadata") >= 0)
            {
                sPath = MSSDatabase.cDatabase.pGetParValue("CFGPathAPI");
                if (sysRight(sPath, 1) != "\\")
                    sPath += "\\";

                sPath = sPath + args.Name.Substring(0, args.Name.IndexOf(",")) + ".dll";
            }

            MyAssembly = null;

            // For names outside the substring check, sPath is still "", File.Exists returns false,
            // and null is returned.
            if (File.Exists(sPath))
                MyAssembly = Assembly.LoadFrom(sPath);

            return MyAssembly;
        }

        /// <summary>
        /// All inserts share one transaction on one connection, so a failure in any row of any
        /// table undoes the whole load. The transfer files are deleted only after the commit.
        /// </summary>
        void RunToPcBdsql(string sBackupFileName, bool bLoadAfterERP = false)
        {
            // iStatus records the open transaction: 0 none, 1 ERP, 2 standard. Every rollback and
            // the final commit choose the database from it.
            int iOrder = 0, iStatus = 0, iTerminalLines = 0;
            string sMessage = "", sQry = "", sLines = "", sValues = "";
            bool bOK;
            DataColumn dcTable = null;
            // Guards the MSMVD copy so it runs at most once per call.
            bool bMVDDel = false;

            int iColCount, iRowsCount;
            string sTmp;

            try
            {
                // When loading after the ERP, a start entry is logged first. A logging failure
                // sets CFGStopOnError and is written out, but the load continues.
                if (bLoadAfterERP && !bIsRetryingToPC)
                {
                    pAddLog(iSyncTerminal, sLogStamp, string.Format(GetResourceString("InfMsg_ToPCBDSTDStart"), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()), "", "", LogStatus.Done, 0, iLogType, ref sMessage);
                    if (sMessage != "")
                    {
                        pSetParValue("CFGStopOnError", "1");
                        pWriteException(sMessage);
                    }
                }

                // ERP codes 3, 8 and 11 insert straight into the ERP database. bLoadAfterERP
                // forces the standard database even for these codes.
                if ((!bLoadAfterERP) && ((pGetParValue("CFGERPCode") == "3") || (pGetParValue("CFGERPCode") == "8") || (pGetParValue("CFGERPCode") == "11")))
                {
                    if (!bIsRetryingToPC)
                        pAddLog(iSyncTerminal, sLogStamp, GetResourceString("InfMsg_ConnectERPDB"), "", "", LogStatus.Done, iOrder, iLogType, ref sMessage);
                    if (sMessage != "")
                    {
                        pSetParValue("CFGStopOnError", "1");
                        pWriteException(sMessage);
                    }

                    // A connection failure returns with 8 without throwing, so the catch block
                    // does not run and the 8 reaches pEndProcess unchanged.
                    if (!ERP_Connect(ref sMessage))
                    {
                        if (!bIsRetryingToPC)
                            pAddLog(iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_ConnectERPDB"), sMessage, "", LogStatus.Error, iOrder, iLogType, ref sMessage);
                        else
                            pAddLog(iSyncTerminal, sLogStamp, "RETRY_TOPC", sMessage, "", LogStatus.Error, iOrder, iLogType, ref sMessage);
                        if (sMessage != "")
                        {
                            pSetParValue("CFGStopOnError", "1");
                            pWriteException(sMessage);
                        }
                        iErrorCode = 8;
                        return;
                    }

                    // A failed begin throws before iStatus is set, so the catch block has no
                    // transaction to roll back.
                    if (!ERP_BeginTransaction(out sMessage))
                        throw (new Exception(sMessage));
                    iStatus = 1;
                }
                else
                {
                    if (!bIsRetryingToPC)
                    {
                        pAddLog(iSyncTerminal, sLogStamp, string.Format(GetResourceString("InfMsg_ToPCBDSTDStart"), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()), "", "", LogStatus.Done, 0, iLogType, ref sMessage);
                        if (sMessage != "")
                        {
                            pSetParValue("CFGStopOnError", "1");
                            pWriteException(sMessage);
                        }
                    }

                    if (!STD_Connect(ref sMessage))
                    {
                        if (!bIsRetryingToPC)
                            pAddLog(iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_ConnectStdDB"), sMessage, "", LogStatus.Error, iOrder, iLogType, ref sMessage);
                        else
                            pAddLog(iSyncTerminal, sLogStamp, "RETRY_TOPC", sMessage, "", LogStatus.Error, iOrder, iLogType, ref sMessage);
                        if (sMessage != "")
                        {
                            pSetParValue("CFGStopOnError", "1");
                            pWriteException(sMessage);
                        }
                        iErrorCode = 8;
                        return;
                    }

                    if (!STD_BeginTransaction(ref sMessage))
                        throw (new Exception(sMessage));
                    iStatus = 2;
                }

                // Ler Definições de campos.
                foreach (DataTable dt in TRFDataSet.Tables)
                {
                    // The USR table is skipped; every other table is loaded row by row.
                    if (dt.TableName.ToUpper() == "USR")
                    {

                    }
                    else
                    {
                        // MSMVD is emptied and refilled from the BO source when the RTV table is
                        // reached and CFGMVDFromBO is "1". This target check covers only codes 3
                        // and 8, so with code 11 MSMVD is rewritten through the standard
                        // connection.
                        if ((dt.TableName == "RTV") && (pGetParValue("CFGMVDFromBO") == "1") && !bMVDDel)
                        {
                            if ((!bLoadAfterERP) && ((pGetParValue("CFGERPCode") == "3") || (pGetParValue("CFGERPCode") == "8")))
                            {
                                bOK = ERP_RunQryNoResult("DELETE FROM MSMVD", ref sMessage);

                                if (!bOK)
                                {
                                    ERP_RollBackTransaction();
                                    throw (new Exception(sMessage));
                                }
                            }
                            else
                            {
                                bOK = STD_RunQryNoResult("DELETE FROM MSMVD", ref sMessage);
                                if (!bOK)
                                {
                                    STD_RollBackTransaction();
                                    throw (new Exception(sMessage));
                                }
                            }

                            // The last four selected constants fill MVDVND, MVDSYNCR, MVDTIPO and
                            // MVDTERM by position in the INSERT below.
                            DataTable dtMVD = BO_RunQryWithResult("SELECT MVDCOD,MVDLIN,MVDLBP,MVDTPP,MVDMXR,MVDOPC,MVDACL,'0','S','',0  FROM MSMVD", out sMessage);
                            if (sMessage != "")
                                throw (new Exception(sMessage));

                            if ((dtMVD != null) && (dtMVD.Rows.Count > 0))
                            {
                                foreach (DataRow drMVD in dtMVD.Rows)
                                {
                                    sQry = "INSERT INTO MSMVD(MVDCOD,MVDLIN,MVDLBP,MVDTPP,MVDMXR,MVDOPC,MVDACL,MVDVND,MVDSYNCR,MVDTIPO,MVDTERM) VALUES(";
                                    // Columns 1, 4 and 10 go in unquoted as numbers. MVDLBP and
                                    // MVDOPC have apostrophes replaced by ´ so the quoted literals
                                    // stay closed.
                                    sQry += sysQuotedStr(drMVD[0].ToString()) + ",";
                                    sQry += drMVD[1].ToString() + ",";
                                    sQry += sysQuotedStr(drMVD[2].ToString().Replace("'", "´")) + ",";
                                    sQry += sysQuotedStr(drMVD[3].ToString()) + ",";
                                    sQry += drMVD[4].ToString() + ",";
                                    sQry += sysQuotedStr(drMVD[5].ToString().Replace("'", "´")) + ",";
                                    sQry += sysQuotedStr(drMVD[6].ToString()) + ",";
                                    sQry += sysQuotedStr(drMVD[7].ToString()) + ",";
                                    sQry += sysQuotedStr(drMVD[8].ToString()) + ",";
                                    sQry += sysQuotedStr(drMVD[9].ToString()) + ",";
                                    sQry += drMVD[10].ToString() + ")";

                                    if ((!bLoadAfterERP) && ((pGetParValue("CFGERPCode") == "3") || (pGetParValue("CFGERPCode") == "8")))
                                    {
                                        bOK = ERP_RunQryNoResult(sQry, ref sMessage);
                                        if (!bOK)
                                        {
                                            ERP_RollBackTransaction();
                                            throw (new Exception(sMessage));
                                        }
                                    }
                                    else
                                    {
                                        bOK = STD_RunQryNoResult(sQry, ref sMessage);
                                        if (!bOK)
                                        {
                                            STD_RollBackTransaction();
                                            throw (new Exception(sMessage));
                                        }
                                    }

                                    // This runs after each inserted row and turns ´ back into an
                                    // apostrophe in MVDTPP and MVDOPC across the whole table.
                                    if (bOK)
                                    {
                                        if ((!bLoadAfterERP) && ((pGetParValue("CFGERPCode") == "3") || (pGetParValue("CFGERPCode") == "8")))
                                            bOK = ERP_RunQryNoResult("UPDATE MSMVD SET MVDTPP = REPLACE(MVDTPP, '´', ''''), MVDOPC = REPLACE(MVDOPC, '´', '''')", ref sMessage);
                                        else
                                            bOK = STD_RunQryNoResult("UPDATE MSMVD SET MVDTPP = REPLACE(MVDTPP, '´', ''''), MVDOPC = REPLACE(MVDOPC, '´', '''')", ref sMessage);
                                    }
                                    // sTmp keeps the original error, because pAddLog may overwrite
                                    // sMessage through its ref parameter.
                                    if (!bOK)
                                    {
                                        sTmp = sMessage;
                                        pAddLog(iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_CopyMSMVD"), sMessage, "", LogStatus.Error, iOrder, iLogType, ref sMessage);
                                        if (sMessage != "")
                                        {
                                            pSetParValue("CFGStopOnError", "1");
                                            pWriteException(sMessage);
                                        }
                                        iErrorCode = 12;
                                        if (iStatus == 1)
                                            ERP_RollBackTransaction();
                                        else if (iStatus == 2)
                                            STD_RollBackTransaction();
                                        throw (new Exception(sTmp));
                                    }
                                }

                                // Set only after rows were copied, inside the non-empty branch.
                                bMVDDel = true;
                            }
                        }

                        // Definitions for this table are sorted by FDIdx. The value loop pairs the
                        // i-th definition with the i-th DataTable column, so the two orders must
                        // agree.
                        DataView dvFieldsDefs = new DataView(dtFieldsDefs, "FDTableID = " + sysQuotedStr(dt.TableName), "FDIdx", DataViewRowState.CurrentRows);

                        if (!bIsRetryingToPC)
                            pAddLog(iSyncTerminal, sLogStamp, string.Format(GetResourceString("InfMsg_ToPCBDSTDTableDesc"), dt.TableName, pGetTableDesc(dt.TableName, int.Parse(pGetParValue("CFGIdioma")))), "", "", LogStatus.Done, iOrder, iLogType, ref sMessage);
                        if (sMessage != "")
                            throw (new Exception(sMessage));

                        // The same flag goes to Construct_INSERT_SQL and to the value builder, so
                        // the extra sign and terminal values line up with the column list.
                        bool bIncludeTerm = (pGetParValue("CFGERPCode") == "3") || (pGetParValue("CFGIntegraTerminal") == "1");

                        // sQry is used as a format string: each row's sValues becomes argument {0}
                        // through String.Format before execution.
                        sQry = Construct_INSERT_SQL(dvFieldsDefs, dt.TableName, out iColCount, bIncludeTerm, false, pGetParValue("CFGERPCode") == "11", pGetParValue("CFGTableFieldPrefix"), ""); // Construir a SQL.

                        iOrder = iLogOrder;
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Verificar se os conjuntos de linhas chegaram completos.
                            if (dt.TableName.ToUpper() == "DCC")
                            {
                                // Line-count check. A count read from field 46 of DCCACL must
                                // equal the number of DCL rows with the same EXR, TPD, SER and
                                // NDC. A missing DCL table counts as 0. Example: DCCACL gives 3
                                // but 2 DCL rows match, so the load throws and everything is
                                // rolled back.
                                if (sysExtractString(dr["DCCACL"].ToString(), 46, sMSSSEPACL) != "")
                                {
                                    iTerminalLines = sysStringToInt(sysExtractString(dr["DCCACL"].ToString(), 46, sMSSSEPACL));
                                    string sFilter = "{0}EXR = '{1}' AND {0}TPD = '{2}' AND {0}SER = '{3}' AND {0}NDC = '{4}'";

                                    DataRow[] drLines = null;
                                    if (TRFDataSet.Tables["DCL"] != null)
                                    {
                                        drLines = TRFDataSet.Tables["DCL"].Select(String.Format(sFilter, "DCL", dr["DCCEXR"].ToString(), dr["DCCTPD"].ToString(), dr["DCCSER"].ToString(), dr["DCCNDC"].ToString()));
                                        iRowsCount = drLines.Length;
                                    }
                                    else
                                        iRowsCount = 0;

                                    if (iTerminalLines != iRowsCount)
                                        throw new Exception(string.Format("O nº de linhas geradas no terminal({0}) é diferente do nº de linhas que vai no TRF_B_A ({1}) (Documentos). DOC:{2} {3} {4}/{5} ", iTerminalLines.ToString(), iRowsCount.ToString(), dr["DCCEXR"].ToString(), dr["DCCTPD"].ToString(), dr["DCCSER"].ToString(), dr["DCCNDC"].ToString()));
                                }
                            }

                            if (dt.TableName.ToUpper() == "RCC")
                            {
                                // Same check for receipts, using field 15 of RCCACL against
                                // matching RCL rows.
                                if (sysExtractString(dr["RCCACL"].ToString(), 15, sMSSSEPACL) != "")
                                {
                                    iTerminalLines = sysStringToInt(sysExtractString(dr["RCCACL"].ToString(), 15, sMSSSEPACL));
                                    string sFilter = "{0}EXR = '{1}' AND {0}TPD = '{2}' AND {0}SER = '{3}' AND {0}NDC = '{4}'";

                                    DataRow[] drLines = null;
                                    if (TRFDataSet.Tables["RCL"] != null)
                                    {
                                        drLines = TRFDataSet.Tables["RCL"].Select(String.Format(sFilter, "RCL", dr["RCCEXR"].ToString(), dr["RCCTPD"].ToString(), dr["RCCSER"].ToString(), dr["RCCNDC"].ToString()));
                                        iRowsCount = drLines.Length;
                                    }
                                    else
                                        iRowsCount = 0;

                                    if (iTerminalLines != iRowsCount)
                                        throw new Exception(string.Format("O nº de linhas geradas no terminal ({0}) é diferente do nº de linhas que vai no TRF_B_A ({1}) (Recibos). REC:{2} {3} {4}/{5}", iTerminalLines.ToString(), iRowsCount.ToString(), dr["RCCEXR"].ToString(), dr["RCCTPD"].ToString(), dr["RCCSER"].ToString(), dr["RCCNDC"].ToString()));
                                }
                            }

                            // The log text lists the first iColCount columns as "NAME : value"
                            // joined by " - ", for example "DCCTPD : X - DCCSER : Y".
                            sLines = "";
                            for (int i = 0; i < iColCount; i++) // Linhas a mostrar no log.
                            {
                                dcTable = dt.Columns[i];
                                if (sLines != "") sLines += " - ";
                                sLines += dcTable.ColumnName + " : " + dr[dcTable].ToString();
                            }

                            // Positional columns of a field-definition row: index 3 holds the
                            // field name and index 6 the type, where "NUM" marks a numeric field.
                            int iColType = 6, iColName = 3;
                            string sColName = "";
                            sValues = "";
                            for (int i = 0; i < dt.Columns.Count; i++) // Nomes por extenso.
                            {
                                // The loop stops at the shorter of the column count and the
                                // definition count, so columns beyond the definitions get no
                                // value.
                                if (i >= dvFieldsDefs.Count)
                                    break;

                                sColName = dvFieldsDefs[i].Row[iColName].ToString();

                                dcTable = dt.Columns[i];
                                if (sValues != "") sValues += ", ";
                                // Fixed Values.
                                if (dvFieldsDefs[i].Row[iColType].ToString() == "NUM")
                                {
                                    // Numbers become unquoted literals with a dot decimal mark. A
                                    // value printed as 12,5 under a comma-decimal culture is sent
                                    // as 12.5.
                                    sValues += sysStringToDouble(dr[dcTable].ToString()).ToString().Replace(",", ".");
                                }
                                else
                                {
                                    // Unless CFGIgnoreSize is "1", text is trimmed and cut to the
                                    // definition's FDLen. Example: FDLen "10" cuts "ABCDEFGHIJKL"
                                    // to "ABCDEFGHIJ". For DCCCLI under ERP code 3, an empty value
                                    // is replaced by CFGCliEmpresa.
                                    if (pGetParValue("CFGIgnoreSize") != "1")
                                    {
                                        if (sColName == "DCCCLI")
                                        {
                                            if ((sColName == "DCCCLI") && (pGetParValue("CFGERPCode") == "3") && (dr[dcTable].ToString().Trim() == ""))
                                                sValues += sysQuotedStr(sysLeft(pGetParValue("CFGCliEmpresa"), sysStringToInt(dvFieldsDefs[i].Row["FDLen"].ToString())));
                                            else
                                                if ((sColName == "DCTLOT") || (sColName == "DCTNSR"))
                                                sValues += sysQuotedStr(sysLeft(dr[dcTable].ToString().Trim(), sysStringToInt(dvFieldsDefs[i].Row["FDLen"].ToString())).Replace("'", "''"));
                                            else
                                                sValues += sysQuotedStr(sysLeft(dr[dcTable].ToString().Trim(), sysStringToInt(dvFieldsDefs[i].Row["FDLen"].ToString())));
                                        }
                                        else
                                            sValues += sysQuotedStr(sysLeft(dr[dcTable].ToString().Trim(), sysStringToInt(dvFieldsDefs[i].Row["FDLen"].ToString())).Replace("'", "´"));
                                    }
                                    else
                                    {
                                        if (sColName == "DCCCLI")
                                        {
                                            if ((sColName == "DCCCLI") && (pGetParValue("CFGERPCode") == "3") && (dr[dcTable].ToString().Trim() == ""))
                                                sValues += sysQuotedStr(pGetParValue("CFGCliEmpresa"));
                                            else
                                                if ((sColName == "DCTLOT") || (sColName == "DCTNSR"))
                                                sValues += sysQuotedStr(dr[dcTable].ToString().Trim().Replace("'", "''"));
                                            else
                                                sValues += sysQuotedStr(dr[dcTable].ToString().Trim().Replace("'", "´"));
                                        }
                                        else
                                            sValues += sysQuotedStr(dr[dcTable].ToString().Trim().Replace("'", "´"));
                                    }
                                }
                            }

                            // Every row ends with the salesman code and 'N' after the
                            // definition-driven values.
                            sValues += ", " + sysQuotedStr(sSalesMan) + ", 'N'";

                            if (bIncludeTerm)
                            {
                                string sSinal = "";
                                // For document and receipt tables under ERP code 3, the sign comes
                                // from the category of the document type named in the row's
                                // <table>TPD column. Categories 1, 2, 4 and 5 give P, A, C and F;
                                // any other category leaves the sign empty.
                                if ((dt.TableName == "DCC") || (dt.TableName == "DCL") || (dt.TableName == "DCT") || (dt.TableName == "DCG") || (dt.TableName == "DCP") || (dt.TableName == "RCC") || (dt.TableName == "RCL") || (dt.TableName == "RCI") || (dt.TableName == "RCP"))
                                {
                                    if (pGetParValue("CFGERPCode") == "3")
                                    {
                                        DataRow drDoc = pGetDocumentByMSSCode(dr[dt.TableName + "TPD"].ToString(), out sMessage);
                                        if (drDoc == null)
                                        {
                                            // An unknown document type skips the row entirely:
                                            // nothing is logged, inserted or waited for.
                                            continue;
                                        }

                                        // Categoria
                                        switch (drDoc["DOCCateg"].ToString())
                                        {
                                            case "1": sSinal = "P"; break;
                                            case "2": sSinal = "A"; break;
                                            case "4": sSinal = "C"; break;
                                            case "5": sSinal = "F"; break;
                                        }
                                    }
                                    else
                                        sSinal = "";
                                }
                                // Appends the quoted sign and then the terminal number, e.g. sign
                                // F and terminal 7 for a category 5 document on terminal 7.
                                sValues += ", " + sysQuotedStr(sSinal) + ", " + iSyncTerminal;
                            }

                            if (!bIsRetryingToPC)
                                pAddLog(iSyncTerminal, sLogStamp, sLines, "", "", LogStatus.Done, iOrder, iLogType, ref sMessage);
                            if (sMessage != "")
                                throw (new Exception(sMessage));

                            // The target database is chosen by the same rule as the transaction
                            // opened above, so each insert runs inside that transaction.
                            if ((!bLoadAfterERP) && ((pGetParValue("CFGERPCode") == "3") || (pGetParValue("CFGERPCode") == "8") || (pGetParValue("CFGERPCode") == "11")))
                                bOK = ERP_RunQryNoResult(String.Format(sQry, sValues), ref sMessage);
                            else
                                bOK = STD_RunQryNoResult(String.Format(sQry, sValues), ref sMessage);

                            // On failure the row is rendered back into transfer-line form and
                            // stored on the log stamp with the error and the full SQL. 9 is then
                            // set, the transaction is rolled back and the error is thrown.
                            if (!bOK)
                            {
                                sTmp = sMessage;
                                if (!bIsRetryingToPC)
                                {
                                    string sTRFLine = "";
                                    sTRFLine += pCreateTRFLine(dvFieldsDefs, "A", dt.TableName, dr, 1, false) + "\r\n";

                                    pSetLogStatus(sLogStamp, LogStatus.Error, sMessage + "\r\n" + String.Format(sQry, sValues), sTRFLine, ref sMessage);
                                }
                                else
                                    pAddLog(iSyncTerminal, sLogStamp, "RETRY_TOPC", sMessage, "", LogStatus.Error, iOrder, iLogType, ref sMessage);
                                if (sMessage != "")
                                {
                                    pSetParValue("CFGStopOnError", "1");
                                    pWriteException(sMessage);
                                }
                                iErrorCode = 9;
                                if (iStatus == 1)
                                    ERP_RollBackTransaction();
                                else if (iStatus == 2)
                                    STD_RollBackTransaction();
                                throw (new Exception(sTmp));
                            }

                            // An optional pause of CFGTimeWaitToPC milliseconds follows each row.
                            // The value is parsed on every row, so a non-numeric setting throws
                            // and aborts the load.
                            if (int.Parse(pGetParValue("CFGTimeWaitToPC")) > 0)
                                System.Threading.Thread.Sleep(int.Parse(pGetParValue("CFGTimeWaitToPC")));
                        }
                    }
                }
                // Commit happens once, after all tables. A failed commit is rolled back and
                // thrown.
                if (iStatus == 1)
                {
                    if (!ERP_CommitTransaction(out sMessage))
                    {
                        ERP_RollBackTransaction();
                        throw (new Exception(sMessage));
                    }
                }
                else if (iStatus == 2)
                {
                    if (!STD_CommitTransaction(ref sMessage))
                    {
                        STD_RollBackTransaction();
                        throw (new Exception(sMessage));
                    }
                }

                // apagar o TRF_B_A.
                string sPath = sTerFolder;
                // A trailing backslash is added only when missing, so both folder forms give the
                // same path.
                if (sysRight(sPath, 1) != "\\")
                    sPath += "\\";
                sPath += "ToPC\\_TRF_B_A.TXT";

                // Runs only after a successful commit. File.Delete does not fail on a missing
                // file, but does fail when the ToPC folder is missing.
                File.Delete(sPath);

                // apagar o TRF_XX.SDF.
                if (sSDFFileNameToWork != "")
                {
                    // The transfer database is closed first so the SDF file is not held open when
                    // it is deleted.
                    if (Trf_Database.bConnected)
                        Trf_Database.CloseDatabase();
                    File.Delete(sSDFFileNameToWork);
                }
            }
            catch (Exception er)
            {
                // Every exception from the try block ends here and sets 11, so the 9 and 12 set
                // before their throws end as 11. The rollback below runs even when one was already
                // done, and iErroLogs is then set to 1.
                pSetLogStatus(sLogStamp, LogStatus.Error, er.Message, "", ref sMessage);
                iErrorCode = 11;
                if (sMessage != "")
                {
                    pSetParValue("CFGStopOnError", "1");
                    pWriteException(sMessage);
                }
                if (iStatus == 1)
                    ERP_RollBackTransaction();
                else if (iStatus == 2)
                    STD_RollBackTransaction();
                iErroLogs = 1;
            }
        }
    }
}
