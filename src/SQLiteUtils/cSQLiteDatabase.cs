/*
 * Wraps a single SQLite connection, with an optional password key, an optional current transaction
 * and the last error message. Public operations catch their exceptions, store the message and
 * return false, so callers test the result and then read GetErrorMsg. Every command is built by
 * pCreateCommand, which attaches the current transaction. A transaction therefore covers the
 * statements run between BeginTransaction and CommitTransaction or RollbackTransaction, and both
 * of those end it. ExecuteQuery fills a DataTable, reusing columns that already exist in it.
 */
using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace SQLiteUtils
{
    /// <summary>
    /// Base de dados SQLite local (ficheiros .sdf do terminal, da impressão, das definições e do driver).
    /// Um ficheiro encriptado abre-se com a sua chave.
    /// </summary>
    public class cSQLiteDatabase
    {
        public enum eOpenMode
        {
            OpenReadWrite
        }

        private SqliteConnection sqlConnection = null;
        private SqliteTransaction sqlTransaction = null;
        private string sErrorMsg = "";

        static cSQLiteDatabase()
        {
            // Sets up the native SQLite provider once, before the class is first used.
            SQLitePCL.Batteries_V2.Init();
        }

        /// <summary>
        /// Only tells whether a connection object exists; a failed OpenDatabase leaves it false.
        /// </summary>
        public bool bConnected
        {
            get { return sqlConnection != null; }
        }

        // Abre (e cria, se faltar) o ficheiro; com sKey abre um ficheiro encriptado, que sem a chave certa é recusado.
        public bool OpenDatabase(string sFile, eOpenMode eMode, string sKey = "")
        {
            // Reopening first disposes the previous connection and any transaction still open on
            // it.
            CloseDatabase();
            try
            {
                SqliteConnectionStringBuilder csBuilder = new SqliteConnectionStringBuilder();
                csBuilder.DataSource = sFile;
                csBuilder.Mode = SqliteOpenMode.ReadWriteCreate;
                // Without pooling, the Dispose in CloseDatabase releases the file instead of
                // keeping it in a pool.
                csBuilder.Pooling = false;
                if (!string.IsNullOrEmpty(sKey))
                    csBuilder.Password = sKey;
                sqlConnection = new SqliteConnection(csBuilder.ToString());
                sqlConnection.Open();
                // Open alone may not read the file; this query does, so a wrong key or a file that
                // is not a database fails here and goes to the catch.
                using (SqliteCommand sqlCommand = new SqliteCommand("SELECT count(*) FROM sqlite_master", sqlConnection))
                    sqlCommand.ExecuteScalar();
                sErrorMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message;
                // Clears the half-opened connection, so bConnected is false after a failure.
                CloseDatabase();
                return false;
            }
        }

        public void CloseDatabase()
        {
            if (sqlTransaction != null)
                sqlTransaction.Dispose();
            sqlTransaction = null;
            if (sqlConnection != null)
                sqlConnection.Dispose();
            sqlConnection = null;
        }

        // Preenche dt: mantém as colunas (e os seus tipos) e a chave de uma tabela já criada, acrescenta as que faltam.
        public bool ExecuteQuery(string sQuery, ref DataTable dt)
        {
            try
            {
                using (SqliteCommand sqlCommand = pCreateCommand(sQuery))
                using (SqliteDataReader sqlReader = sqlCommand.ExecuteReader())
                {
                    if (dt == null)
                        dt = new DataTable();
                    // Maps each reader ordinal to a column index in dt; for example, if dt already
                    // has columns B,A and the query returns A,B, aColumns becomes {1,0}.
                    int[] aColumns = new int[sqlReader.FieldCount];
                    for (int i = 0; i < sqlReader.FieldCount; i++)
                    {
                        string sName = sqlReader.GetName(i);
                        if (!dt.Columns.Contains(sName))
                            dt.Columns.Add(sName, pFieldType(sqlReader, i));
                        aColumns[i] = dt.Columns.IndexOf(sName);
                    }
                    // Loading is done between BeginLoadData and EndLoadData. A key violation in a
                    // table created beforehand surfaces as an exception and returns false, but
                    // rows read before the error stay in dt.
                    dt.BeginLoadData();
                    while (sqlReader.Read())
                    {
                        DataRow dr = dt.NewRow();
                        for (int i = 0; i < sqlReader.FieldCount; i++)
                            dr[aColumns[i]] = sqlReader.IsDBNull(i) ? DBNull.Value : sqlReader.GetValue(i);
                        dt.Rows.Add(dr);
                    }
                    dt.EndLoadData();
                }
                // Marks the loaded rows as Unchanged rather than Added.
                dt.AcceptChanges();
                sErrorMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message;
                return false;
            }
        }

        // Executa uma ou várias instruções separadas por ';'.
        public bool ExecuteNonQuery(string sQuery)
        {
            try
            {
                // All statements in the text run; pSetRun relies on this for its INSERT OR IGNORE
                // followed by UPDATE.
                using (SqliteCommand sqlCommand = pCreateCommand(sQuery))
                    sqlCommand.ExecuteNonQuery();
                sErrorMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message;
                return false;
            }
        }

        public bool BeginTransaction()
        {
            try
            {
                // With no open connection this fails and returns false with the message.
                sqlTransaction = sqlConnection.BeginTransaction();
                return true;
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message;
                return false;
            }
        }

        public bool CommitTransaction()
        {
            return pEndTransaction(true);
        }

        public bool RollbackTransaction()
        {
            return pEndTransaction(false);
        }

        public string GetErrorMsg()
        {
            return sErrorMsg;
        }

        private bool pEndTransaction(bool bCommit)
        {
            try
            {
                // With no transaction begun, this throws, and the catch turns it into false.
                if (bCommit)
                    sqlTransaction.Commit();
                else
                    sqlTransaction.Rollback();
                return true;
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.Message;
                return false;
            }
            finally
            {
                // Runs whether or not the commit or rollback succeeded, so later commands run
                // outside any transaction.
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
                sqlTransaction = null;
            }
        }

        private SqliteCommand pCreateCommand(string sQuery)
        {
            // This exception is caught by ExecuteQuery and ExecuteNonQuery, which then return
            // false with this message.
            if (sqlConnection == null)
                throw new InvalidOperationException("A base de dados não está aberta");
            SqliteCommand sqlCommand = sqlConnection.CreateCommand();
            sqlCommand.CommandText = sQuery;
            sqlCommand.Transaction = sqlTransaction;
            return sqlCommand;
        }

        // O tipo que o SQLite declara para a coluna; texto quando não declara nenhum.
        private static Type pFieldType(SqliteDataReader sqlReader, int iColumn)
        {
            // The declared type decides the column type: "BIGINT" gives long because INT is tested
            // first, "NUMERIC(10,2)" gives decimal, and "VARCHAR(20)" gives string.
            string sType = (sqlReader.GetDataTypeName(iColumn) ?? "").ToUpperInvariant();
            if (sType.Contains("INT"))
                return typeof(long);
            if (sType.Contains("REAL") || sType.Contains("FLOA") || sType.Contains("DOUB"))
                return typeof(double);
            if (sType.Contains("NUM") || sType.Contains("DEC"))
                return typeof(decimal);
            return typeof(string);
        }
    }
}
