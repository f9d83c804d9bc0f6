/*
 * Loads a terminal's transfer data into TRFDataSet, one DataTable per three-letter table code,
 * after the backoffice and field-definition configuration has been read.
 * pConnectAndLoadConfigurations connects the databases and fills cDefinitions.dtFieldsDefs for the
 * row matching sMSSProductVersion. pLoadTRF and pLoadSDF both build their table layouts from those
 * definitions, so they depend on that call having succeeded first. pLoadTRF parses the framed text
 * file _TRF_B_A.TXT, and pLoadSDF reads a SQLite transfer file. pLoadFilesToProcess returns the
 * ordered list of files under sTerFolder\ToPC, with the bMYMSS flag choosing between the TRF_B_A
 * and TRF_B_M file names.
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
using MSSSage50c;
using MSSSageBusiness;
using MSSSageRetail;
using MSSSageX3;
using MSSSendys;
using MSSXD;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;

namespace ToPC
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// MyEnterCriticalSection returns an int handle, and MyLeaveCriticalSection takes that
        /// handle back rather than the name.
        /// </summary>
        [DllImport("GlobalCriticalSection")]
        static extern int MyEnterCriticalSection(IntPtr CriticalSectionName);
        [DllImport("GlobalCriticalSection")]
        static extern int MyLeaveCriticalSection(int CriticalSectionHandle);
        [DllImport("MISDBLoader", CallingConvention = CallingConvention.StdCall)]
        private static extern int CheckProduct(IntPtr ProdutCode, int Terminal, IntPtr Path);

        private string sLogStamp;
        /// <summary>
        /// Base folder whose ToPC subfolder holds the TRF text file, TRF_INFO.ini and the .sdf
        /// transfer files.
        /// </summary>
        private string sTerFolder;

        /// <summary>
        /// Cleared at the start of both pLoadTRF and pLoadSDF, so it only ever holds the tables
        /// from the latest load.
        /// </summary>
        DataSet TRFDataSet = new DataSet("DSTRF");
        private Boolean bAPILoaded = false;
        private Boolean bIsRetryingToPC = false;
        private Boolean bTestEmail = false;
        /// <summary>
        /// Selects the TRF_B_M file names instead of TRF_B_A, both for the file search and for the
        /// encrypted-file check in pLoadSDF.
        /// </summary>
        private Boolean bMYMSS = false;
        private int iTerminalDestino = 0;
        private string sUserDestino = "";
        private string TEMDFT = "";
        private string TEMDEST = "";
        private string TEMDESTU = "";
        private string TPDDEST = "";
        private string TPDMYM = "";
        private string sFileToPCByMYMSS = "";
        private Boolean bToPCMyMSSERP = false;
        private Action StartProcess = null;
        internal MainWindow wMain;
        private System.Drawing.Icon icoToPC = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/ToPC;component/Resources/ToPC.ico")).Stream);
        private ArrayList aAnimatedIcons = new ArrayList();

        /// <summary>
        /// Used as the VSVersion filter that picks the current version row and as the FDVersion
        /// filter on field definitions.
        /// </summary>
        private string sMSSProductVersion = "";

        DataTable dtTipoDocGco = new DataTable();
        DataTable dtTipoDocBanNxt = new DataTable();
        private string sCustomization = "";

        string sSDFFileNameToWork = "";
        int iErroLogs = 0;
        /// <summary>
        /// Set by pLoadSDF from the file name and passed to Trf_Connect.
        /// </summary>
        Boolean bEncrypted = false;

        /// <summary>
        /// The window is minimized before pStartProcess runs, so processing begins with it already
        /// minimized.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.WindowState = WindowState.Minimized;
            pStartProcess();
        }

        /// <summary>
        /// Returns false without logging when the ini read fails or no version row matches. Every
        /// other failure is logged with a "Loading : " prefix and sets cDatabase.iErrorCode to 1.
        /// </summary>
        private Boolean pConnectAndLoadConfigurations()
        {
            string sMsg = "";
            try
            {
                // Unlike the steps after it, a failed ini read neither logs nor sets iErrorCode.
                if(!cDatabase.BO_IniRead(ref sMsg))
                    return false;
                if(!cDatabase.BO_Connect(ref sMsg))
                    throw new Exception("Erro a ligar à base de dados do backoffice");
                // The backoffice, driver, salesman and document loads run only when iNTimesToPC is
                // 1. Otherwise only the definitions database part below runs. The 150 ms pauses
                // add 1.35 s in total in the first case and 0.6 s in the second.
                if (cDatabase.iNTimesToPC == 1)
                {
                    cDriver.pLoadBOConfigs(ref sMsg);
                    // These loaders report errors through sMsg, so any non-empty text is turned
                    // into an exception. Because each error throws, sMsg is still empty whenever
                    // the next loader starts.
                    if (sMsg != "")
                        throw new Exception("Erro as configurações do backoffice: " + sMsg);
                    Thread.Sleep(150);
                    cDatabase.pLoadDriverConfigs(ref sMsg);
                    if (sMsg != "")
                        throw new Exception("Erro as configurações do driver: " + sMsg);
                    Thread.Sleep(150);
                    pSelectLanguage(cDatabase.Language);
                    // For ERP code 9, any version other than 1 or 2 is overwritten with 1; for
                    // example, a stored 3 becomes 1.
                    if (cDatabase.pGetParValue("CFGERPCode") == "9")
                    {
                        if (cDatabase.pGetParValue("CFGERPVersion") != "1" && cDatabase.pGetParValue("CFGERPVersion") != "2")
                            cDatabase.pSetParValue("CFGERPVersion", "1");
                    }
                    Thread.Sleep(150);
                    cDriver.pLoadSalesman(ref sMsg);
                    if (sMsg != "")
                        throw new Exception("Erro as configurações do utilizador: " + sMsg);
                    Thread.Sleep(150);
                    cDriver.pLoadDocuments(ref sMsg);
                    if (sMsg != "")
                        throw new Exception("Erro ao carregar os documentos: " + sMsg);
                    Thread.Sleep(150);
                }
                if (!cDatabase.Def_Connect(GetResourceString("ErrMsg_ConnectDefDB")))
                    throw new Exception("Erro a ligar à base de dados de configurações de campos");
                Thread.Sleep(150);
                cDefinitions.pLoadMSSVersions(cDatabase.Def_Database);
                Thread.Sleep(150);
                // Needs an exact match on the quoted product version. With no match the method
                // returns false, and with several matches the first row is used.
                DataView dvMSSVersions = new DataView(cDefinitions.dtMSSVersions, "VSVersion = " + cStrings.sysQuotedStr(sMSSProductVersion), "", DataViewRowState.CurrentRows);                
                if (dvMSSVersions.Count == 0)
                    return false;
                else
                    cDatabase.drCurrentVersion = dvMSSVersions[0];
                Thread.Sleep(150);
                // Loads the version tables and field definitions for the chosen row, which later
                // become the column layouts in pLoadTRF and pLoadSDF.
                cDefinitions.pLoadVersionTables(cDatabase.Def_Database, cDatabase.drCurrentVersion.Row);
                Thread.Sleep(150);
                cDefinitions.pLoadFieldsDefs(cDatabase.Def_Database, cDatabase.drCurrentVersion.Row);
                return true;
            }
            catch (Exception ex)
            {
                cDatabase.pWriteException("Loading : " + ex.Message);
                cDatabase.iErrorCode = 1;
                return false;
            }
        }

        /// <summary>
        /// Reads _TRF_B_A.TXT using the ANSI code page of the Portuguese culture. Only records of
        /// type A are kept. Returns true for an empty file, and on any exception it logs "Load TRF
        /// : " and returns false while leaving sMsg empty.
        /// </summary>
        private Boolean pLoadTRF(out string sMsg, Boolean bLoadAfterERP = false)
        {
            string sFileString;
            object[] aKeysTRF;
            DataRow drTRF;
            int iCount, iKeyCount;
            int filePos = 0, lastPos = 0;
            string searchStr = "";
            string sRTyp;
            string sTable;
            char cLineStart = cStrings.sMSSSTX;
            // When loading after the ERP, every STX in the text is rewritten to SOH. SOH then acts
            // as the line marker, both here and inside fGetLine.
            if (bLoadAfterERP)
            {
                cLineStart = cStrings.sMSSSOH;
            }
            DataRow rLine = null;
            sMsg = "";

            try
            {
                TRFDataSet.Tables.Clear();
                System.Globalization.CultureInfo ciIn = System.Globalization.CultureInfo.GetCultureInfo("pt");
                string sTrfFile = sTerFolder + "\\ToPC\\_TRF_B_A.TXT";
                StreamReader srReader = new StreamReader(sTrfFile, Encoding.GetEncoding(ciIn.TextInfo.ANSICodePage), true);
                sFileString = srReader.ReadToEnd();
                srReader.Close();

                string sTrfInfoFile = sTerFolder + "\\ToPC\\TRF_INFO.ini";
                string sVersion = cIniFile.sysIniReadValue(sTrfInfoFile, "INFO", "VERSION");

                if (bLoadAfterERP)
                    sFileString = sFileString.Replace(cStrings.sMSSSTX, cStrings.sMSSSOH);

                if (sFileString != "")
                {
                    // fGetLine advances filePos and lastPos, and the loop ends when it returns an
                    // empty string.
                    searchStr = cUtils.fGetLine(sFileString, ref filePos, ref lastPos, bLoadAfterERP);

                    while (searchStr != "")
                    {
                        // With the marker at index 0, the record type is the character at index 1
                        // and the table code occupies indexes 3 to 5.
                        sRTyp = searchStr.Substring(searchStr.IndexOf(cLineStart) + 1, 1);
                        sTable = searchStr.Substring(searchStr.IndexOf(cLineStart) + 3, 3);
                        
                        if (sRTyp == "A")
                        {
                            // The first record for a table code builds its DataTable from that
                            // table's field definitions, ordered by FDIdx and labelled in the
                            // CFGIdioma language. ERP code 1 adds DCTQtdBonus to DCT, and FILEPOS
                            // is always appended as the final column.
                            if (TRFDataSet.Tables.IndexOf(sTable) == -1)
                            {
                                cDatabase.dvFieldsFromTable = new DataView(cDefinitions.dtFieldsDefs, "FDVersion = " + cStrings.sysQuotedStr(sMSSProductVersion) + " AND FDTableID = " + cStrings.sysQuotedStr(sTable), "FDIdx", DataViewRowState.CurrentRows);
                                DataTable dtLocalTable = cDefinitions.pCreateTableStructure(cDatabase.dvFieldsFromTable, sTable, cDatabase.pGetParValue("CFGIdioma"), false);
                                if (cDatabase.pGetParValue("CFGERPCode") == "1" && sTable == "DCT")
                                    dtLocalTable.Columns.Add("DCTQtdBonus");
                                
                                dtLocalTable.Columns.Add("FILEPOS");
                                TRFDataSet.Tables.Add(dtLocalTable);
                            }
                            rLine = TRFDataSet.Tables[sTable].NewRow();
                            // Keeps the payload from index 7 up to, but not including, the ETX
                            // marker.
                            searchStr = searchStr.Substring(7, searchStr.IndexOf(cStrings.sMSSETX) - 7);
                            // With CFGChangeQuote set to 1, each single quote is doubled, so a'b
                            // becomes a''b.
                            if (cDatabase.pGetParValue("CFGChangeQuote") == "1")
                            {
                                if (searchStr.IndexOf("'") >= 0)
                                    searchStr = searchStr.Replace("'", "''");
                            }
                            iKeyCount = 0;
                            // The loop stops before the last column, so FILEPOS is never filled
                            // from the payload. Payload field j+1 goes into column j; Decimal
                            // columns are converted, and all others are stored as text. The loop
                            // also counts the primary key columns.
                            for (int j = 0; j < TRFDataSet.Tables[sTable].Columns.Count - 1; j++)
                            {
                                if (rLine.Table.Columns[j].DataType.ToString() == "System.Decimal")
                                    rLine[j] = cConversions.sysStringToDecimal(cStrings.sysExtractString(searchStr, j + 1, cStrings.sMSSSEP));
                                else
                                    rLine[j] = cStrings.sysExtractString(searchStr, j + 1, cStrings.sMSSSEP);
                                if (TRFDataSet.Tables[sTable].PrimaryKey.Contains(TRFDataSet.Tables[sTable].Columns[j]))
                                    iKeyCount++;
                            }

                            aKeysTRF = new object[iKeyCount];

                            iCount = 0;
                            // Collects the key values in column order, which is the order that
                            // Rows.Find expects.
                            for (int j = 0; j < TRFDataSet.Tables[sTable].Columns.Count - 1; j++)
                            {
                                if (TRFDataSet.Tables[sTable].PrimaryKey.Contains(TRFDataSet.Tables[sTable].Columns[j]))
                                {
                                    aKeysTRF[iCount] = rLine[j];
                                    iCount++;
                                }
                            }

                            // Records the read position that fGetLine reached after this line.
                            rLine["FILEPOS"] = filePos;

                            // When a row with the same key is already present, it is deleted
                            // before the new row is added, so the later line in the file wins. An
                            // Added row that is deleted is removed from the table outright.
                            drTRF = TRFDataSet.Tables[sTable].Rows.Find(aKeysTRF);

                            if (drTRF != null)
                                drTRF.Delete();

                            TRFDataSet.Tables[sTable].Rows.Add(rLine);
                        }
                        searchStr = cUtils.fGetLine(sFileString, ref filePos, ref lastPos, bLoadAfterERP);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                cDatabase.pWriteException("Load TRF : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens the file through Trf_Connect and queries sqlite_master to list its tables. FADD,
        /// FDELETE, FKILL and FUPDATE are skipped. On failure the error is both logged and returned
        /// in sMsg.
        /// </summary>
        private Boolean pLoadSDF(string sTRF_B_A_File, out string sMsg, Boolean bLoadAfterERP = false)
        {
            sMsg = "";

            try
            {
                bEncrypted = false;
                // A file counts as encrypted when its name contains the E-prefixed mask for the
                // current mode.
                if(bMYMSS)
                {
                    if (cStrings.sysStringCount(sTRF_B_A_File, "ETRF_B_M") > 0)
                        bEncrypted = true;
                }
                else
                {
                    if (cStrings.sysStringCount(sTRF_B_A_File, "ETRF_B_A") > 0)
                        bEncrypted = true;
                }
                    

                cDatabase.Trf_Connect(sTRF_B_A_File, GetResourceString("ErrMsg_ConnectTrfDB"), bEncrypted, false);

                TRFDataSet.Tables.Clear();
                DataTable dtTables = null;
                cDatabase.Trf_Database.ExecuteQuery("Select tbl_name From sqlite_master Where type = 'table'", ref dtTables);

                DataTable dtLocalTable;
                string sTableName;
                string sqlOrder = "";
                foreach (DataRow drTable in dtTables.Rows)
                {
                    dtLocalTable = null;
                    sTableName = drTable["tbl_name"].ToString();
                    if (sTableName == "FADD" || sTableName == "FDELETE" || sTableName == "FKILL" || sTableName == "FUPDATE")
                    { }
                    else
                    {
                        // The code taken here selects the field definitions, and with an MS prefix
                        // it names the table that is queried.
                        sTableName = cStrings.sysMiddle(drTable["tbl_name"].ToString(), 2);
                        cDatabase.dvFieldsFromTable = new DataView(cDefinitions.dtFieldsDefs, "FDVersion = " + cStrings.sysQuotedStr(sMSSProductVersion) + " AND FDTableID = " + cStrings.sysQuotedStr(sTableName), "FDIdx", DataViewRowState.CurrentRows);
                        dtLocalTable = cDefinitions.pCreateTableStructure(cDatabase.dvFieldsFromTable, sTableName, cDatabase.pGetParValue("CFGIdioma"), false);
                        string sTemp = cDefinitions.pGetTableFieldsListQuery(sTableName);

                        // DCC and RCC rows are read in date-then-time order, while the other
                        // tables use no ORDER BY.
                        if (sTableName == "DCC")
                            sqlOrder = "ORDER BY DCCDTA, DCCHOR";
                        else if (sTableName == "RCC")
                            sqlOrder = "ORDER BY RCCDTA, RCCHOR";
                        else
                            sqlOrder = "";

                        // VIS is read once with all columns just to count them; that count
                        // includes the FILEPOS column added by this query. With exactly 29
                        // columns, the generated field list is replaced by 27 named VIS columns
                        // followed by ten empty string literals.
                        if (sTableName == "VIS")
                        {
                            DataTable dtVisTable = null;
                            cDatabase.Trf_Database.ExecuteQuery("Select *, rowid as FILEPOS From MS" + sTableName + " WHERE 1 = 1 " + sqlOrder, ref dtVisTable);
                            if (dtVisTable.Columns.Count == 29)
                                sTemp = "VISDTI,VISHRI,VISDTF,VISHRF,VISTIP,VISCLI,VISLCE,VISSTS,VISGP1,VISGP2,VISGP3,VISGPT,VISGTS,VISRIE,VISRIS,VISRIN,VISRFE,VISRFS,VISRFN,VISSU1,VISSU2,VISSU3,VISLUS,VISVEN,VISRTC,VISRTL,VISACL,'','','','','','','','','',''";
                        }

                        if (bLoadAfterERP)
                            cDatabase.Trf_Database.ExecuteQuery("Select " + sTemp + ", " + sTableName + "ST3, rowid as FILEPOS From MS" + sTableName + " WHERE 1 = 1 " + sqlOrder, ref dtLocalTable);
                        else
                            cDatabase.Trf_Database.ExecuteQuery("Select " + sTemp + ", " + sTableName + "ST3, rowid as FILEPOS From MS" + sTableName + " WHERE ifnull(" + sTableName + "ST3, '') <> 'I' " + sqlOrder, ref dtLocalTable);

                        // The ST1 column is dropped only when it is found after the first column.
                        if (dtLocalTable.Columns.IndexOf(sTableName + "ST1") > 0)
                            dtLocalTable.Columns.Remove(sTableName + "ST1");
                        dtLocalTable.TableName = sTableName;

                        if (cDatabase.pGetParValue("CFGERPCode") == "1" && sTableName == "DCT")
                            dtLocalTable.Columns.Add("DCTQtdBonus");

                        // Tables without rows are not added, so unlike pLoadTRF the dataset holds
                        // only non-empty tables.
                        if (dtLocalTable != null && dtLocalTable.Rows.Count > 0)
                            TRFDataSet.Tables.Add(dtLocalTable);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                cDatabase.pWriteException("Load TRF : " + ex.Message);
                sMsg = "Load TRF : " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// In TRF_B_A mode the list starts with _TRF_B_A.TXT and then TRF_B_A.TXT, each included
        /// only if it exists. The matching .sdf files come next in sorted order.
        /// </summary>
        private string [] pLoadFilesToProcess()
        {
            List<string> sFilesLoaded = new List<string>();
            string sMask = "";
            if (!bMYMSS)
            {
                string sTrfFile = sTerFolder + "\\ToPC\\TRF_B_A.TXT";
                string sTrfFileTemp = sTerFolder + "\\ToPC\\_TRF_B_A.TXT";
                if (File.Exists(sTrfFileTemp))
                {
                    sFilesLoaded.Add(sTrfFileTemp);
                }
                if (File.Exists(sTrfFile))
                {
                    sFilesLoaded.Add(sTrfFile);
                }
                sMask = "TRF_B_A";
            }
            else
                sMask = "TRF_B_M";

            List<string[]> aTRFFiles = new List<string[]>();
            // The pattern requires the mask followed by an underscore, and it also matches the
            // E-prefixed encrypted names.
            var files = Directory.GetFiles(sTerFolder + "\\ToPC", "*" + sMask + "_*.sdf", SearchOption.TopDirectoryOnly);

            for (int i = 0; i <= files.Length - 1; i++)
            {
                // The sort key is the text after the mask, with the E prefix removed first. For
                // example, ETRF_B_A_20.sdf and TRF_B_A_10.sdf give _20.sdf and _10.sdf, so
                // encryption does not affect the order.
                aTRFFiles.Add(new string[] { cStrings.sysExtractString(files[i].Replace("E" + sMask, sMask), 2, sMask), files[i] });
            }

            // This is a text sort, not a numeric one, so _10.sdf comes before _9.sdf.
            string[][] result = (from entry in aTRFFiles orderby entry[0] select entry).ToArray();

            for (int i = 0; i <= result.Length - 1; i++)
            {
                sFilesLoaded.Add(result[i][1]);
            }

            return sFilesLoaded.ToArray();
        }
    }
}
