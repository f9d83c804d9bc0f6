/*
 * Produces a PDF copy of a back-office document and the text used to notify about it.
 * CreateAttachmentDocument copies the document's rows and related reference tables into a freshly
 * built local SQLite database. It then writes an INI file and runs an external print engine that
 * renders the PDF, using a lock file and a process check so only one render uses the shared folder
 * at a time. ParseMSG fills [DCC...] placeholders in a message template from a document header
 * row. CreateDataJSON builds JSON key-value text for a command and identifies the company by its
 * tax registration number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Data.OleDb;
using System.Data.Odbc;
using Microsoft.Win32;
using System.Resources;
using MSSDUtils;
using MSSDefinitions;
using MSSDriver;
using MSSArtsoft;
using MSSEticadata19;
using MSSSageBusiness;
using MSSDatabase;
using MSSSage100c;
using MSSPrimavera9;
using MSSPrimavera10;
using MSSSageRetail;
using MSSSage50c;
using MSSXD;
using SQLiteUtils;



namespace ToPC
{
    /// <summary>
    /// Lógica interior para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns the PDF path for the document identified by year, type, series and number,
        /// rendering it with the chosen layout only when no copy exists yet. On failure it returns
        /// an empty string and puts the error text in sMsg.
        /// </summary>
        private static string CreateAttachmentDocument(string sEXR, string sTPD, string sSER, int iNDC, int iTerminal, string sLayout, out string sMsg)
        {
            // Holds the lock file open for the whole render so other callers wait in the loop
            // below; it is released both on success and in the catch block.
            FileStream fsLock = null;

            string lLayout      = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BOLayouts\\" + sLayout;

            string printPath    = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PrintEngine";

            // The target database is deleted and rebuilt on every render, while the template under
            // Files supplies only the table schemas.
            string dbToPath     = printPath + "\\PrintEngine\\MSS_DataBase.sdf";
            string dbFromPath   = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Files\\MSS_DataBase.sdf";

            string iniPath      = printPath + "\\PrintEngine\\PrintEngine.ini";
            string engPath      = printPath + "\\KClient.exe";
            string lockPath     = printPath + "\\PrintEngine\\Lock.txt";

            // The cached PDF name joins the four key parts with dashes, e.g. A, FT, 1 and 15 give
            // A-FT-1-15.PDF under PrintCopy.
            string pdfPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PrintCopy\\" + sEXR + "-" + sTPD + "-" + sSER + "-" + iNDC.ToString() + ".PDF";

            cSQLiteDatabase dbTo    = new cSQLiteDatabase();
            cSQLiteDatabase dbFrom  = new cSQLiteDatabase();

            // Doubles single quotes so the values can sit inside SQL string literals, e.g. O'Neil
            // becomes O''Neil; null is treated as empty.
            string sqlEXR = (sEXR ?? "").Replace("'", "''");
            string sqlTPD = (sTPD ?? "").Replace("'", "''");
            string sqlSER = (sSER ?? "").Replace("'", "''");

            string v = "";
            sMsg = "";

            try
            {
                // A PDF already rendered for this document is reused as is, and sMsg stays empty.
                if (File.Exists(pdfPath))
                    return pdfPath;

                if (!Directory.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PrintCopy"))
                    Directory.CreateDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PrintCopy");

                // Waits, checking once per second, until no KClient process runs from this
                // PrintEngine folder and the lock file can be opened. File.Open with only a mode
                // opens for read/write with no sharing, so it throws while another holder has the
                // file open.
                while (true)
                {
                    bool bKClient = false;

                    Process[] processes = Process.GetProcessesByName("KClient.exe");

                    foreach (Process process in processes)
                    {
                        if (process.MainModule.FileName.IndexOf(printPath) >= 0)
                        {
                            bKClient = true;
                            break;
                        }
                    }

                    // Checking for the engine first avoids rebuilding the database and INI while a
                    // previous render is still reading them.
                    if (bKClient)
                        Thread.Sleep(1000);
                    else
                    {
                        try
                        {
                            fsLock = File.Open(lockPath, FileMode.OpenOrCreate);
                            break;
                        }
                        catch
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }

                // The SQLite journal is removed as well so the new database does not start from
                // leftover state.
                File.Delete(dbToPath);
                File.Delete(dbToPath + "-journal");

                if (!dbTo.OpenDatabase(dbToPath, cSQLiteDatabase.eOpenMode.OpenReadWrite))
                    throw new Exception(dbTo.GetErrorMsg());

                // All schema creation and row inserts run in one transaction, committed only after
                // every table has been copied.
                dbTo.BeginTransaction();

                // The order of this array must match aCondition below, since both are read with
                // the same index.
                string[]    aTables     = new string[] {   "DCC", "DCL", "DCT", "DCG", "DCP", 
                                                            "CLI", "ART", "TPD", "TER", "USR", "PAG", "CVD", "ZON",
                                                            "RCC", "RCL", "RCP",
                                                            "CBC", "CBD", "CBP"};

                string          sTables     = "'MSDCC', 'MSDCL', 'MSDCT', 'MSDCG', 'MSDCP', " +
                                                "'MSCLI', 'MSART', 'MSTPD', 'MSTER', 'MSUSR', 'MSPAG', 'MSCVD', 'MSZON', " +
                                                "'MSRCC', 'MSRCL', 'MSRCP', " +
                                                "'MSCBC', 'MSCBD', 'MSCBP'";

                if (!dbFrom.OpenDatabase(dbFromPath, cSQLiteDatabase.eOpenMode.OpenReadWrite))
                    throw new Exception(dbFrom.GetErrorMsg());

                DataTable dt = null;

                // Selecting by tbl_name returns the CREATE statements of the tables and also of
                // any indexes defined on them, which are replayed on the target database.
                if (!dbFrom.ExecuteQuery("Select sql From sqlite_master Where tbl_name in (" + sTables + ")", ref dt))
                    throw new Exception(dbFrom.GetErrorMsg());
                
                foreach (DataRow dr in dt.Rows)
                {
                    if (!dbTo.ExecuteNonQuery(dr[0].ToString()))
                        throw new Exception(dbTo.GetErrorMsg());
                }

                dbFrom.CloseDatabase();

                // The country code for the print engine comes from terminal 1's PMSS parameter;
                // with no such row it defaults to PT.
                DataTable dtTer = cDatabase.BO_RunQryWithResult("SELECT TERVAL FROM MSTER WHERE TERPAR = 'PMSS' AND TERTER = 1", out sMsg);

                if (sMsg != "")
                    throw new Exception(sMsg);

                if (dtTer.Rows.Count > 0)
                    v = dtTer.Rows[0][0].ToString();
                else
                    v = "PT";

                // One filter per table: document tables match on the four key columns, CLI and ART
                // are joined to the document header and lines so only the customer and articles
                // used are copied, and the four empty entries copy USR, PAG, CVD and ZON in full.
                List<string> aCondition = new List<string>();

                aCondition.Add(" Where DCCEXR = '" + sqlEXR + "' And DCCTPD = '" + sqlTPD + "' And DCCSER = '" + sqlSER + "' And DCCNDC = " + iNDC.ToString());
                aCondition.Add(" Where DCLEXR = '" + sqlEXR + "' And DCLTPD = '" + sqlTPD + "' And DCLSER = '" + sqlSER + "' And DCLNDC = " + iNDC.ToString());
                aCondition.Add(" Where DCTEXR = '" + sqlEXR + "' And DCTTPD = '" + sqlTPD + "' And DCTSER = '" + sqlSER + "' And DCTNDC = " + iNDC.ToString());
                aCondition.Add(" Where DCGEXR = '" + sqlEXR + "' And DCGTPD = '" + sqlTPD + "' And DCGSER = '" + sqlSER + "' And DCGNDC = " + iNDC.ToString());
                aCondition.Add(" Where DCPEXR = '" + sqlEXR + "' And DCPTPD = '" + sqlTPD + "' And DCPSER = '" + sqlSER + "' And DCPNDC = " + iNDC.ToString());
                
                aCondition.Add(" Join MSDCC On CLICOD = DCCCLI Where DCCEXR = '" + sqlEXR + "' And DCCTPD = '" + sqlTPD + "' And DCCSER = '" + sqlSER + "' And DCCNDC = " + iNDC.ToString());
                aCondition.Add(" Join MSDCL On ARTCOD = DCLART Where DCLEXR = '" + sqlEXR + "' And DCLTPD = '" + sqlTPD + "' And DCLSER = '" + sqlSER + "' And DCLNDC = " + iNDC.ToString());
                aCondition.Add(" Where TPDCOD = '" + sqlTPD + "'");
                // Terminal settings for the current terminal and for terminal 0 are both copied.
                aCondition.Add(" Where TERTER = " + iTerminal.ToString() + " OR TERTER = 0");
                aCondition.Add("");
                aCondition.Add("");
                aCondition.Add("");
                aCondition.Add("");

                aCondition.Add(" Where RCCEXR = '" + sqlEXR + "' And RCCTPD = '" + sqlTPD + "' And RCCSER = '" + sqlSER + "' And RCCNDC = " + iNDC.ToString());
                aCondition.Add(" Where RCLEXR = '" + sqlEXR + "' And RCLTPD = '" + sqlTPD + "' And RCLSER = '" + sqlSER + "' And RCLNDC = " + iNDC.ToString());
                aCondition.Add(" Where RCPEXR = '" + sqlEXR + "' And RCPTPD = '" + sqlTPD + "' And RCPSER = '" + sqlSER + "' And RCPNDC = " + iNDC.ToString());
                aCondition.Add(" Where CBCEXR = '" + sqlEXR + "' And CBCTPD = '" + sqlTPD + "' And CBCSER = '" + sqlSER + "' And CBCNDC = " + iNDC.ToString());
                aCondition.Add(" Where CBDEXR = '" + sqlEXR + "' And CBDTPD = '" + sqlTPD + "' And CBDSER = '" + sqlSER + "' And CBDNDC = " + iNDC.ToString());
                aCondition.Add(" Where CBPEXR = '" + sqlEXR + "' And CBPTPD = '" + sqlTPD + "' And CBPSER = '" + sqlSER + "' And CBPNDC = " + iNDC.ToString());

                int i = 0;
                
                string sInsert = "";
                string sSelect = "";

                List<string> aFields        = null;
                List<string> aFieldsTypes   = null;

                foreach (string table in aTables)
                {
                    // Loads the field names and types of the table, which drive both the SELECT
                    // column list and the INSERT statements.
                    MSSDefinitions.cDefinitions.pGetTableFieldsList(table, ref aFields, ref aFieldsTypes);

                    sSelect = MSSDefinitions.cDefinitions.Construct_SELECT_SQL(aFields, table, true);

                    // The filter is appended to the generated SELECT, so it must start with a
                    // space and a Where or Join clause.
                    DataTable dtSel = cDatabase.BO_RunQryWithResult(sSelect + aCondition[i], out sMsg);

                    if (sMsg != "")
                        throw new Exception(sMsg);

                    sInsert = "";
                    
                    foreach (DataRow dr in dtSel.Rows)
                    {
                        // INSERT OR REPLACE lets rows whose key already exists in the target be
                        // overwritten instead of failing the batch.
                        sInsert += MSSDefinitions.cDefinitions.Construct_INSERT_SQL(dr, aFields, aFieldsTypes, table, true, iTerminal, false).Replace("INSERT INTO", "INSERT OR REPLACE INTO") + ";";

                        if (i == 100)
                        {
                            if (!dbTo.ExecuteNonQuery(sInsert))
                                throw new Exception(dbTo.GetErrorMsg());

                            i = 0;
                            sInsert = "";
                        }
                    }

                    // Inserts collected for the table are executed together as one
                    // semicolon-separated statement string.
                    if (sInsert != "")
                    {
                        if(!dbTo.ExecuteNonQuery(sInsert))
                            throw new Exception(dbTo.GetErrorMsg());
                    }

                    // Keeps the condition index in step with the table being copied.
                    i++;
                }

                dbTo.CommitTransaction();
                dbTo.CloseDatabase();

                // The INI is recreated from scratch so no key from an earlier render stays behind.
                File.Delete(iniPath);

                cIniFile.sysIniWriteValue(iniPath, "PRINT", "LAYOUT", lLayout);
                cIniFile.sysIniWriteValue(iniPath, "PRINT", "PRINTER", "");
                cIniFile.sysIniWriteValue(iniPath, "PRINT", "TYPE", "1");
                // TYPE 1, COPIES 0, PRINTPDF X and PDFNAME tell the engine to write the PDF file,
                // PAR_0 to PAR_3 pass the document key to the layout, and COUNTRY carries the code
                // read above.
                cIniFile.sysIniWriteValue(iniPath, "PRINT", "COUNTRY", v);
                cIniFile.sysIniWriteValue(iniPath, "PRINT", "COPIES", "0");
                cIniFile.sysIniWriteValue(iniPath, "PRINT", "PAR_0", sEXR);
                cIniFile.sysIniWriteValue(iniPath, "PRINT", "PAR_1", sTPD);
                cIniFile.sysIniWriteValue(iniPath, "PRINT", "PAR_2", sSER);
                cIniFile.sysIniWriteValue(iniPath, "PRINT", "PAR_3", iNDC.ToString());
                cIniFile.sysIniWriteValue(iniPath, "PRINT", "PRINTPDF", "X");
                cIniFile.sysIniWriteValue(iniPath, "PRINT", "PDFNAME", pdfPath);
                
                // Runs synchronously: the engine reads the INI and database prepared above, and
                // its RESULT is read only after it exits.
                Process pEng = Process.Start(engPath, "PrintEngine");
                pEng.WaitForExit();

                string sError = cIniFile.sysIniReadValue(iniPath, "PRINT", "RESULT");

                if (sError != "")
                {
                    // The engine encodes line breaks as <13> and <10>; e.g. Err<13><10>Line2
                    // becomes Err, a newline, then Line2.
                    sError = sError.Replace("<13>", Environment.NewLine);
                    sError = sError.Replace("<10>", "");

                    throw new Exception(sError);
                }

                // The lock is released only after the engine has finished, letting the next
                // waiting caller proceed.
                fsLock.Close();
                File.Delete(lockPath);

                sMsg = "";

                return pdfPath;
            }
            catch (Exception err)
            {
                // The lock file is removed on failure too, otherwise later calls would see it held
                // only while this handle was open but would keep finding the file.
                if (fsLock != null)
                {
                    fsLock.Close();
                    File.Delete(lockPath);
                }

                if (dbTo.bConnected)
                    dbTo.CloseDatabase();
                
                if (dbFrom.bConnected)
                    dbFrom.CloseDatabase();
                
                sMsg = err.Message;
                // An empty path signals failure; the reason is in sMsg.
                return "";
            }
        }

        /// <summary>
        /// Replaces each placeholder of the form [DCCfield.n] with the value of that header column.
        /// Dates and times are formatted, and DCCACL yields its n-th part.
        /// </summary>
        private static string ParseMSG(string sText, DataRow dRowDCC)
        {
            string sResult = sText;

            string search;
            string field;
            int length;

            string type;

            int i = 0;
            int f = 0;

            // Each pass handles the first remaining placeholder; String.Replace removes every copy
            // of it at once, so repeated tokens cost one pass.
            while (sResult.IndexOf("[DCC") >= 0)
            {
                i = sResult.IndexOf("[DCC");
                f = sResult.IndexOf("]", i);

                // A placeholder needs a closing bracket after its start; without one, f is -1 and
                // Substring throws.
                search = sResult.Substring(i, f - i + 1);
                // After removing the brackets, the text before the first dot is the column name
                // and the text after it is the number, e.g. [DCCNDC.0] gives DCCNDC and 0.
                field = cStrings.sysExtractString(search.Replace("[", "").Replace("]", ""), 1, '.');
                length = cConversions.sysStringToInt(cStrings.sysExtractString(search.Replace("[", "").Replace("]", ""), 2, '.'));

                // The field definition's FDType decides how the value is formatted.
                type = cDefinitions.pGetFieldDef(field)["FDType"].ToString();

                // For DCCACL the number selects which part of the value to take, splitting on the
                // ACL separator.
                if (field == "DCCACL")
                    sResult = sResult.Replace(search, cStrings.sysExtractString(dRowDCC[field].ToString(), length, cStrings.sMSSSEPACL));
                else
                {
                    if (type == "DAT")
                        sResult = sResult.Replace(search, cConversions.sysMSSDateTimeFormated(dRowDCC[field].ToString(), 1));
                    else if (type == "HOR")
                        sResult = sResult.Replace(search, cConversions.sysMSSTimeFormated(dRowDCC[field].ToString(), true));
                    else
                        sResult = sResult.Replace(search, dRowDCC[field].ToString());
                }
            }

            return sResult;
        }

        /// <summary>
        /// Builds the inner JSON key-value text for a notification; returns empty when no company
        /// tax number is configured or the command is not 1, 2 or 3. It throws if the configuration
        /// query reports an error.
        /// </summary>
        private static string CreateDataJSON(DataRow dRowDCC, int iCommand = 1, string sTitle = "", string sMessage = "")
        {
            string sCompany = "";
            string sMsg = "";

            DataTable dt = cDatabase.BO_RunQryWithResult("SELECT CFGVAL FROM BOMSCFG WHERE CFGGRP = 'Company' AND CFGPAR = 'TaxRegistrationNumber'", out sMsg);

            if (sMsg != "")
                throw new Exception(sMsg);

            if (dt != null && dt.Rows.Count > 0)
                sCompany = dt.Rows[0][0].ToString();

            // Without a tax registration number the notification cannot name its company, so
            // nothing is built.
            if (sCompany == "")
                return "";

            string json = "";

            switch (iCommand)
            {
                case 1:
                    // The template has no outer braces, so string.Format can fill {0} to {6}
                    // without escaping.
                    json = @"
                            ""CMD"": ""{0}"",
                            ""COMP"": ""{1}"",
                            ""EXR"": ""{2}"", 
                            ""TPD"": ""{3}"",
                            ""SER"": ""{4}"",
                            ""NDC"": ""{5}"",
                            ""ACL"": ""{6}""
                            ";
                    // EXR is sent as the year joined to DCCEDI with the ACL separator; the
                    // remaining fields come straight from the header row.
                    json = string.Format(json, iCommand.ToString(), sCompany, dRowDCC["DCCEXR"].ToString() + cStrings.sMSSSEPACL.ToString() + dRowDCC["DCCEDI"].ToString(), dRowDCC["DCCTPD"].ToString(), dRowDCC["DCCSER"].ToString(), dRowDCC["DCCNDC"].ToString(), dRowDCC["DCCACL"].ToString());
                    break;
                
                // Commands 2 and 3 reuse the EXR and TPD keys to carry the title and the message
                // text.
                case 2: case 3:
                    json = @"
                            ""CMD"": ""{0}"",
                            ""COMP"": ""{1}"",
                            ""EXR"": ""{2}"", 
                            ""TPD"": ""{3}""
                            ";
                    json = string.Format(json, iCommand.ToString(), sCompany, sTitle, sMessage);
                    break;
            }

            return json;
        }
    }
}
