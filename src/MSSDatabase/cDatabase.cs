/*
 * Holds process-wide run state and parameters, and routes queries to three server connections and
 * four local SQLite databases. Setup order matters: BO_IniRead fills the paths and the backoffice
 * connection string, Drv_Connect uses the driver database path, pLoadDriverConfigs fills the
 * parameter dictionary, and ERP_Connect and STD_Connect then read their connection strings from
 * it. Each server connection is a cConnection that keeps one open connection and at most one
 * transaction, which every command it runs joins. Errors come back as message strings, and
 * pWriteException appends them to a log file next to the program.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Text;
using MSSDUtils;
using SQLiteUtils;

namespace MSSDatabase
{
    /// <summary>
    /// Estado da execução, parâmetros e ligações às bases de dados: backoffice (BO), ERP e standard (STD) por
    /// ODBC, ou OleDb quando a string de ligação começa por "Provider="; bases de dados SQLite locais.
    /// </summary>
    public static class cDatabase
    {
        /// <summary>
        /// Several names share one number, so a value stored as 0, 1, 2 or 5 casts back the same
        /// whichever name was used to write it.
        /// </summary>
        public enum LogStatus
        {
            Done = 0, SUCCESS = 0,
            Error = 1, ERROR = 1, eError = 1,
            eNew = 2,
            Info = 5, eInfo = 5
        }

        /// <summary>
        /// These are bit flags combined with |. The default filter below is 3, which is Critical
        /// plus Error.
        /// </summary>
        [Flags]
        public enum LogTypes
        {
            Critical = 1,
            Error = 2,
            Warning = 4,
            Diagnostic = 8,
            Information = 16
        }

        public static int iErrorCode = 0;
        public static int iSyncTerminal = 0;
        public static LogTypes iLogType = LogTypes.Critical | LogTypes.Error;
        public static int iLogOrder = 0;
        public static int iNTimesToPC = 0;
        public static string sUser = "";
        public static string sSalesMan = "";
        public static DataRow drCurrentSalesman = null;
        public static DataRowView drCurrentVersion = null;
        public static DataView dvFieldsFromTable = null;
        public static bool bToPCMyMSS = false;
        /// <summary>
        /// Drv_GetLogs replaces this table with the rows of the requested run.
        /// </summary>
        public static DataTable tLogs = new DataTable();

        // MSSBO.INI [MSSBO]
        public static string SyncroPath = "";
        public static string MISPath = "";
        public static string Language = "";
        public static string sEncryptionPassword = "";
        /// <summary>
        /// BO_IniRead fills these, and BO_Connect, Drv_Connect and Def_Connect read them, so
        /// BO_IniRead must be called first.
        /// </summary>
        private static string sBOConnection = "";
        private static string sDriverDatabase = "";
        private static string sDefinitionsDatabase = "";

        /// <summary>
        /// These SQLite handles are shared by the whole program. Drv_Connect and Def_Connect open
        /// theirs on the first call and reuse it while bConnected is set, and Trf_Connect opens the
        /// chosen handle on every call.
        /// </summary>
        public static cSQLiteDatabase Drv_Database = new cSQLiteDatabase();
        public static cSQLiteDatabase Def_Database = new cSQLiteDatabase();
        public static cSQLiteDatabase Trf_Database = new cSQLiteDatabase();
        public static cSQLiteDatabase TrfToPCMyMSS_Database = new cSQLiteDatabase();

        /// <summary>
        /// Three independent connections, each with its own transaction state, so a commit on one
        /// does not touch the others.
        /// </summary>
        private static readonly cConnection BO = new cConnection();
        private static readonly cConnection ERP = new cConnection();
        private static readonly cConnection STD = new cConnection();

        /// <summary>
        /// Parameter names ignore case, so CFGIdioma and cfgidioma are the same entry.
        /// </summary>
        private static readonly Dictionary<string, string> aParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static string sProgramFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        #region Parâmetros

        // "" quando o parâmetro não existe.
        public static string pGetParValue(string sName)
        {
            string sValue;
            return aParameters.TryGetValue(sName, out sValue) ? sValue : "";
        }

        public static void pSetParValue(string sName, string sValue)
        {
            // Null is stored as "", so pGetParValue never returns null. A later set with the same
            // name replaces the value.
            aParameters[sName] = sValue ?? "";
        }

        // Os parâmetros da base de dados do driver (tabela DRVPAR); sobrepõem-se aos do backoffice.
        // CFGTimeWaitToPC e CFGIdioma, lidos como números, têm um valor por omissão quando nenhum dos dois os tem.
        public static void pLoadDriverConfigs(ref string sMsg)
        {
            sMsg = "";
            if (!Drv_Connect(ref sMsg))
                return;
            DataTable dt = null;
            // A failed open or query leaves the dictionary unchanged and reports the error through
            // sMsg.
            if (!Drv_Database.ExecuteQuery("SELECT PARNAME, PARVAL FROM DRVPAR", ref dt))
            {
                sMsg = Drv_Database.GetErrorMsg();
                return;
            }
            // Names that are already present, compared without case, are overwritten by the DRVPAR
            // value.
            foreach (DataRow dr in dt.Rows)
                pSetParValue(dr["PARNAME"].ToString(), dr["PARVAL"].ToString());
            // The defaults also apply when DRVPAR holds the parameter with an empty value.
            if (pGetParValue("CFGTimeWaitToPC") == "")
                pSetParValue("CFGTimeWaitToPC", "0");
            if (pGetParValue("CFGIdioma") == "")
                pSetParValue("CFGIdioma", "1");
        }

        #endregion

        #region Backoffice

        // Lê MSSBO.INI ao lado do programa; falta do ficheiro ou de uma chave devolve false com a razão,
        // que fica também em ToPC_Exceptions.log.
        public static bool BO_IniRead(ref string sMsg)
        {
            string sIniFile = Path.Combine(sProgramFolder, "MSSBO.INI");
            if (!File.Exists(sIniFile))
            {
                sMsg = "Ficheiro não encontrado: " + sIniFile;
                pWriteException(sMsg);
                return false;
            }
            // Each call reads the file again, and a missing section or key reads as "".
            Func<string, string> fRead = sKey => cIniFile.sysIniReadValue(sIniFile, "MSSBO", sKey);
            sBOConnection = fRead("BOConnection");
            SyncroPath = fRead("SyncroPath");
            MISPath = fRead("MISPath");
            Language = fRead("Language");
            sEncryptionPassword = fRead("EncryptionPassword");
            // Path.Combine keeps an absolute value as it is and places a relative one under the
            // program folder.
            sDriverDatabase = Path.Combine(sProgramFolder, fRead("DriverDatabase"));
            sDefinitionsDatabase = Path.Combine(sProgramFolder, fRead("DefinitionsDatabase"));
            // All fields are assigned before this check, so a false result still keeps the values
            // that were found. EncryptionPassword is not required and may stay empty.
            foreach (string sKey in new[] { "BOConnection", "SyncroPath", "MISPath", "Language", "DriverDatabase", "DefinitionsDatabase" })
            {
                if (fRead(sKey) == "")
                {
                    sMsg = "Falta a chave [MSSBO] " + sKey + " em " + sIniFile;
                    pWriteException(sMsg);
                    return false;
                }
            }
            sMsg = "";
            return true;
        }

        public static bool BO_Connect(ref string sMsg)
        {
            // Uses the connection string set by BO_IniRead. Connect first closes any connection
            // already open, discarding its transaction.
            return BO.Connect(sBOConnection, ref sMsg);
        }

        public static DataTable BO_RunQryWithResult(string sQuery, out string sMsg)
        {
            return BO.RunQryWithResult(sQuery, out sMsg);
        }

        public static bool BO_RunQryNoResult(string sQuery, out string sMsg)
        {
            return BO.RunQryNoResult(sQuery, out sMsg);
        }

        public static bool BO_BeginTransaction(ref string sMsg)
        {
            return BO.BeginTransaction(out sMsg);
        }

        public static bool BO_Commit(ref string sMsg)
        {
            return BO.EndTransaction(true, out sMsg);
        }

        public static bool BO_Rollback(ref string sMsg)
        {
            return BO.EndTransaction(false, out sMsg);
        }

        #endregion

        #region ERP (parâmetro CFGERPConnection)

        public static OdbcConnection ERP_OdbcDatabase
        {
            get { return ERP.dbConnection as OdbcConnection; }
        }

        public static OleDbConnection ERP_OleDBDatabase
        {
            get { return ERP.dbConnection as OleDbConnection; }
        }

        public static bool ERP_Connected
        {
            // True once Connect succeeds. A failed Connect or any Disconnect sets the connection
            // back to null.
            get { return ERP.dbConnection != null; }
        }

        public static bool ERP_Connect(ref string sMsg)
        {
            // The connection string comes from the parameter dictionary, so pLoadDriverConfigs or
            // pSetParValue must run before this.
            return ERP.Connect(pGetParValue("CFGERPConnection"), ref sMsg);
        }

        public static void ERP_Disconnect(ref string sMsg)
        {
            ERP.Disconnect(ref sMsg);
        }

        public static bool ERP_BeginTransaction(out string sMsg)
        {
            return ERP.BeginTransaction(out sMsg);
        }

        public static bool ERP_CommitTransaction(out string sMsg)
        {
            return ERP.EndTransaction(true, out sMsg);
        }

        public static void ERP_RollBackTransaction()
        {
            string sMsg;
            // The message is discarded, and a rollback with no open transaction does nothing.
            ERP.EndTransaction(false, out sMsg);
        }

        public static bool ERP_RunQryNoResult(string sQuery, ref string sMsg)
        {
            return ERP.RunQryNoResult(sQuery, out sMsg);
        }

        public static DataTable ERP_RunQryWithResult(string sQuery, out string sMsg)
        {
            return ERP.RunQryWithResult(sQuery, out sMsg);
        }

        #endregion

        #region Base de dados standard (parâmetro CFGSTDConnection)

        public static OdbcConnection STD_OdbcDatabase
        {
            get { return STD.dbConnection as OdbcConnection; }
        }

        public static OleDbConnection STD_OleDBDatabase
        {
            get { return STD.dbConnection as OleDbConnection; }
        }

        public static bool STD_Connect(ref string sMsg)
        {
            return STD.Connect(pGetParValue("CFGSTDConnection"), ref sMsg);
        }

        public static void STD_Disconnect(ref string sMsg)
        {
            STD.Disconnect(ref sMsg);
        }

        public static bool STD_BeginTransaction(ref string sMsg)
        {
            return STD.BeginTransaction(out sMsg);
        }

        public static bool STD_CommitTransaction(ref string sMsg)
        {
            return STD.EndTransaction(true, out sMsg);
        }

        public static void STD_RollBackTransaction()
        {
            string sMsg;
            STD.EndTransaction(false, out sMsg);
        }

        public static bool STD_RunQryNoResult(string sQuery, ref string sMsg)
        {
            return STD.RunQryNoResult(sQuery, out sMsg);
        }

        #endregion

        #region Bases de dados locais

        // Base de dados do driver: parâmetros (DRVPAR), log da execução (DRVLOG), estado das execuções (DRVRUN)
        // e log do módulo vendor (DRVVND). É criada quando não existe.
        public static bool Drv_Connect(ref string sMsg)
        {
            sMsg = "";
            if (Drv_Database.bConnected)
                return true;
            // Taken before opening, so the tables are created only for a file that did not exist
            // before this call.
            bool bNew = !File.Exists(sDriverDatabase);
            if (!Drv_Database.OpenDatabase(sDriverDatabase, cSQLiteDatabase.eOpenMode.OpenReadWrite))
            {
                sMsg = Drv_Database.GetErrorMsg();
                return false;
            }
            // All four tables are created in a single batch.
            if (bNew && !Drv_Database.ExecuteNonQuery(
                "CREATE TABLE DRVPAR (PARNAME TEXT PRIMARY KEY, PARVAL TEXT);" +
                "CREATE TABLE DRVLOG (LOGID INTEGER PRIMARY KEY AUTOINCREMENT, LOGTER INTEGER, LOGSTP TEXT, LOGORD INTEGER, LOGDTA TEXT, LOGHOR TEXT, LOGMSG TEXT, LOGOBS TEXT, LOGEXT TEXT, LOGSTS TEXT, LOGEXR TEXT, LOGTPD TEXT, LOGSER TEXT, LOGNDC INTEGER, LOGLIN INTEGER);" +
                "CREATE TABLE DRVRUN (RUNSTP TEXT PRIMARY KEY, RUNTER INTEGER, RUNUSR TEXT, RUNVND TEXT, RUNSTS TEXT, RUNERR TEXT, RUNTRF TEXT);" +
                "CREATE TABLE DRVVND (VNDSTP TEXT, VNDTER INTEGER, VNDUSR TEXT, VNDVND TEXT, VNDDTA TEXT, VNDHOR TEXT, VNDSTS TEXT)"))
            {
                sMsg = Drv_Database.GetErrorMsg();
                Drv_Database.CloseDatabase();
                // Closing and deleting the file means the next call sees it as missing and builds
                // the schema again, rather than opening a half-built database.
                File.Delete(sDriverDatabase);
                return false;
            }
            return true;
        }

        // tLogs: LOGSTS, LOGMSG e LOGOBS da execução sLogStamp, pela ordem em que foram escritos.
        public static bool Drv_GetLogs(string sLogStamp, string sErrMsg)
        {
            string sMsg = "";
            DataTable dt = null;
            // The stamp goes into the SQL between single quotes through sysQuotedStr. Because
            // LOGID autoincrements, ordering by it gives the order in which the rows were written.
            if (!Drv_Connect(ref sMsg) || !Drv_Database.ExecuteQuery("SELECT LOGSTS, LOGMSG, LOGOBS FROM DRVLOG WHERE LOGSTP = " + cStrings.sysQuotedStr(sLogStamp) + " ORDER BY LOGID", ref dt))
            {
                // Connection errors come from sMsg and query errors from the database. On failure
                // tLogs keeps its previous rows.
                pWriteException(sErrMsg + ": " + (sMsg != "" ? sMsg : Drv_Database.GetErrorMsg()));
                return false;
            }
            tLogs = dt;
            return true;
        }

        public static bool Def_Connect(string sErrMsg)
        {
            if (Def_Database.bConnected)
                return true;
            // Unlike Drv_Connect, this never creates the file, so a missing definitions database
            // is reported as an error.
            if (File.Exists(sDefinitionsDatabase) && Def_Database.OpenDatabase(sDefinitionsDatabase, cSQLiteDatabase.eOpenMode.OpenReadWrite))
                return true;
            pWriteException(sErrMsg + ": " + sDefinitionsDatabase + " " + Def_Database.GetErrorMsg());
            return false;
        }

        // Abre um ficheiro de transferência: em Trf_Database, ou em TrfToPCMyMSS_Database com bMyMSS.
        // Um ficheiro encriptado (ETRF) abre-se com a palavra-passe de encriptação de MSSBO.INI.
        public static bool Trf_Connect(string sFile, string sErrMsg, bool bEncrypted, bool bMyMSS)
        {
            cSQLiteDatabase dbTrf = bMyMSS ? TrfToPCMyMSS_Database : Trf_Database;
            // There is no bConnected check, so each call opens sFile in the selected handle.
            // Unencrypted files are opened with an empty password.
            if (dbTrf.OpenDatabase(sFile, cSQLiteDatabase.eOpenMode.OpenReadWrite, bEncrypted ? sEncryptionPassword : ""))
                return true;
            pWriteException(sErrMsg + ": " + sFile + " " + dbTrf.GetErrorMsg());
            return false;
        }

        #endregion

        // Acrescenta a mensagem ao ficheiro ToPC_Exceptions.log ao lado do programa.
        public static void pWriteException(string sMessage)
        {
            try
            {
                // Each line holds the local timestamp, the terminal number in brackets and the
                // message. Only IOException is swallowed.
                File.AppendAllText(Path.Combine(sProgramFolder, "ToPC_Exceptions.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " [" + iSyncTerminal + "] " + sMessage + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }

        // Uma linha do TRF em texto: STX, tipo, tabela e campos separados por sMSSSEP, ETX (como pLoadTRF a lê).
        // Os campos começam em iFirstField (1 = todos); bIntegrated marca a linha como já integrada (SOH).
        public static string pCreateTRFLine(DataView dvFields, string sRecordType, string sTable, DataRow dr, int iFirstField, bool bIntegrated)
        {
            StringBuilder sbLine = new StringBuilder();
            sbLine.Append(bIntegrated ? cStrings.sMSSSOH : cStrings.sMSSSTX).Append(sRecordType).Append(cStrings.sMSSSEP).Append(sTable);
            // Fields are counted from 1. For example, iFirstField 3 with five field rows writes
            // fields 3, 4 and 5, and iFirstField 0 or below is treated as 1.
            for (int i = Math.Max(iFirstField, 1) - 1; i < dvFields.Count; i++)
            {
                string sField = dvFields[i]["FDField"].ToString();
                // A field missing from the row's table is written as DBNull, which gives empty
                // text, so the field count per line stays fixed.
                object oValue = dr.Table.Columns.Contains(sField) ? dr[sField] : DBNull.Value;
                sbLine.Append(cStrings.sMSSSEP);
                // Numbers and dates are formatted with the invariant culture, so 1.5 is written
                // with a point whatever the machine's regional settings.
                if (oValue is IFormattable)
                    sbLine.Append(((IFormattable)oValue).ToString(null, CultureInfo.InvariantCulture));
                else
                    sbLine.Append(oValue.ToString());
            }
            return sbLine.Append(cStrings.sMSSETX).ToString();
        }

        /// <summary>
        /// Uma ligação ADO.NET a um servidor, com a sua transacção; as instruções correm dentro da transacção aberta.
        /// </summary>
        private class cConnection
        {
            /// <summary>
            /// Null when not connected. The ERP_ and STD_ properties cast it to the ODBC or OleDb
            /// type, which gives null for the other kind.
            /// </summary>
            public DbConnection dbConnection = null;
            private DbTransaction dbTransaction = null;

            public bool Connect(string sConnection, ref string sMsg)
            {
                Disconnect(ref sMsg);
                try
                {
                    // Leading spaces are ignored when testing for an OleDb provider string, and
                    // anything else is handed to ODBC.
                    if (sConnection.TrimStart().StartsWith("Provider=", StringComparison.OrdinalIgnoreCase))
                        dbConnection = new OleDbConnection(sConnection);
                    else
                        dbConnection = new OdbcConnection(sConnection);
                    dbConnection.Open();
                    sMsg = "";
                    return true;
                }
                catch (Exception ex)
                {
                    sMsg = ex.Message;
                    // A failed Open leaves no connection, so ERP_Connected reads false for ERP.
                    dbConnection = null;
                    return false;
                }
            }

            public void Disconnect(ref string sMsg)
            {
                sMsg = "";
                try
                {
                    if (dbTransaction != null)
                        dbTransaction.Dispose();
                    if (dbConnection != null)
                        dbConnection.Dispose();
                }
                catch (Exception ex)
                {
                    sMsg = ex.Message;
                }
                // Both fields are cleared even when disposing threw, so the next Connect starts
                // from an empty state.
                dbTransaction = null;
                dbConnection = null;
            }

            public bool BeginTransaction(out string sMsg)
            {
                sMsg = "";
                try
                {
                    // When there is no connection, pConnection throws and its message is returned
                    // in sMsg.
                    dbTransaction = pConnection().BeginTransaction();
                    return true;
                }
                catch (Exception ex)
                {
                    sMsg = ex.Message;
                    return false;
                }
            }

            // Confirma ou anula a transacção aberta; sem transacção não faz nada.
            public bool EndTransaction(bool bCommit, out string sMsg)
            {
                sMsg = "";
                // With no open transaction the result is true and the message is empty.
                if (dbTransaction == null)
                    return true;
                try
                {
                    if (bCommit)
                        dbTransaction.Commit();
                    else
                        dbTransaction.Rollback();
                    return true;
                }
                catch (Exception ex)
                {
                    sMsg = ex.Message;
                    return false;
                }
                finally
                {
                    // This runs even when Commit or Rollback throws, so after a failed commit the
                    // next command runs outside any transaction.
                    dbTransaction.Dispose();
                    dbTransaction = null;
                }
            }

            public bool RunQryNoResult(string sQuery, out string sMsg)
            {
                sMsg = "";
                try
                {
                    using (DbCommand dbCommand = pCommand(sQuery))
                        dbCommand.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    sMsg = ex.Message;
                    return false;
                }
            }

            // null, com a mensagem, quando a consulta falha.
            public DataTable RunQryWithResult(string sQuery, out string sMsg)
            {
                sMsg = "";
                try
                {
                    DataTable dt = new DataTable();
                    using (DbCommand dbCommand = pCommand(sQuery))
                    using (DbDataReader dbReader = dbCommand.ExecuteReader())
                    {
                        for (int i = 0; i < dbReader.FieldCount; i++)
                        {
                            string sName = dbReader.GetName(i);
                            // Duplicate or empty column names become ColumnN, where N is the
                            // 1-based position. For example, SELECT A, A gives columns A and
                            // Column2.
                            dt.Columns.Add(dt.Columns.Contains(sName) || sName == "" ? "Column" + (i + 1) : sName, dbReader.GetFieldType(i));
                        }
                        object[] aValues = new object[dbReader.FieldCount];
                        while (dbReader.Read())
                        {
                            // The same array is reused for every row, and Rows.Add copies its
                            // values into a new DataRow.
                            dbReader.GetValues(aValues);
                            dt.Rows.Add(aValues);
                        }
                    }
                    return dt;
                }
                catch (Exception ex)
                {
                    sMsg = ex.Message;
                    // Null tells the caller that the query failed, while a query that returns no
                    // rows gives an empty table.
                    return null;
                }
            }

            private DbConnection pConnection()
            {
                if (dbConnection == null)
                    throw new InvalidOperationException("Sem ligação à base de dados");
                return dbConnection;
            }

            private DbCommand pCommand(string sQuery)
            {
                DbCommand dbCommand = pConnection().CreateCommand();
                dbCommand.CommandText = sQuery;
                // ADO.NET requires commands on a connection with a pending transaction to carry
                // that transaction. This also puts every statement inside the open transaction, or
                // runs it on its own when none is open.
                dbCommand.Transaction = dbTransaction;
                return dbCommand;
            }
        }
    }
}
