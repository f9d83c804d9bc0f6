/*
 * Tests cDatabase's SQLite wrapper, cSQLiteDatabase, on a new temp file for each test. xUnit
 * creates one instance per test, so each test gets its own sFile and db, and Dispose closes the
 * connection and deletes the file afterwards. The tests cover filling a preset typed table,
 * rollback, error messages, and opening a file encrypted with a key.
 */
using System;
using System.Data;
using System.IO;
using SQLiteUtils;
using Xunit;

namespace ToPC.Tests
{
    public class SQLiteUtilsTests : IDisposable
    {
        readonly string sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
        readonly cSQLiteDatabase db = new cSQLiteDatabase();

        public void Dispose()
        {
            // Closing comes first so the file is released before it is deleted.
            db.CloseDatabase();
            File.Delete(sFile);
        }

        [Fact]
        public void ExecuteQuery_FillsAKeyedTableKeepingItsTypes()
        {
            Assert.True(db.OpenDatabase(sFile, cSQLiteDatabase.eOpenMode.OpenReadWrite));
            Assert.True(db.ExecuteNonQuery("CREATE TABLE MSCLI (CLICOD TEXT, CLIVAL NUMERIC, CLIST3 TEXT); INSERT INTO MSCLI VALUES ('C1', 10.5, NULL); INSERT INTO MSCLI VALUES ('C2', 3, 'I')"));

            DataTable dt = new DataTable("CLI");
            dt.Columns.Add("CLICOD", typeof(string));
            dt.Columns.Add("CLIVAL", typeof(decimal));
            // The preset columns and primary key let the test check that ExecuteQuery fills this
            // table instead of replacing it.
            dt.PrimaryKey = new[] { dt.Columns["CLICOD"] };

            // The C2 row is filtered out by ifnull, and the undeclared CLIST3 and FILEPOS columns
            // are added alongside the preset ones.
            Assert.True(db.ExecuteQuery("SELECT CLICOD, CLIVAL, CLIST3, rowid AS FILEPOS FROM MSCLI WHERE ifnull(CLIST3, '') <> 'I'", ref dt));
            Assert.Single(dt.Rows);
            Assert.Equal(10.5m, dt.Rows.Find("C1")["CLIVAL"]);
            // The first inserted row has rowid 1.
            Assert.Equal(1L, Convert.ToInt64(dt.Rows[0]["FILEPOS"]));
            Assert.Equal(typeof(decimal), dt.Columns["CLIVAL"].DataType);

            // A null table is created by ExecuteQuery.
            DataTable dtNew = null;
            Assert.True(db.ExecuteQuery("SELECT tbl_name FROM sqlite_master WHERE type = 'table'", ref dtNew));
            Assert.Equal("MSCLI", dtNew.Rows[0]["tbl_name"]);
        }

        [Fact]
        public void Transaction_RolledBackLeavesNothingAndErrorsAreReported()
        {
            db.OpenDatabase(sFile, cSQLiteDatabase.eOpenMode.OpenReadWrite);
            db.ExecuteNonQuery("CREATE TABLE MSDCC (DCCNDC INTEGER)");
            db.BeginTransaction();
            // Several statements can go in one call; the rollback undoes both inserts.
            Assert.True(db.ExecuteNonQuery("INSERT INTO MSDCC VALUES (1); INSERT INTO MSDCC VALUES (2)"));
            Assert.True(db.RollbackTransaction());

            DataTable dt = null;
            db.ExecuteQuery("SELECT * FROM MSDCC", ref dt);
            Assert.Empty(dt.Rows);

            // A failing statement returns false, and GetErrorMsg names the missing table.
            Assert.False(db.ExecuteNonQuery("INSERT INTO MSNONE VALUES (1)"));
            Assert.Contains("MSNONE", db.GetErrorMsg());
        }

        [Fact]
        public void EncryptedFile_OpensWithItsKeyOnly()
        {
            db.OpenDatabase(sFile, cSQLiteDatabase.eOpenMode.OpenReadWrite, "chave");
            db.ExecuteNonQuery("CREATE TABLE MSDCC (DCCNDC INTEGER); INSERT INTO MSDCC VALUES (7)");
            db.CloseDatabase();

            // Without the key, the open fails and bConnected is false.
            Assert.False(db.OpenDatabase(sFile, cSQLiteDatabase.eOpenMode.OpenReadWrite));
            Assert.False(db.bConnected);
            Assert.NotEqual("", db.GetErrorMsg());
            Assert.False(db.OpenDatabase(sFile, cSQLiteDatabase.eOpenMode.OpenReadWrite, "errada"));
            DataTable dtTables = null;
            // After a failed open, ExecuteQuery returns false and leaves the table null.
            Assert.False(db.ExecuteQuery("Select tbl_name From sqlite_master Where type = 'table'", ref dtTables));
            Assert.Null(dtTables);
            Assert.NotEqual("", db.GetErrorMsg());

            Assert.True(db.OpenDatabase(sFile, cSQLiteDatabase.eOpenMode.OpenReadWrite, "chave"));
            DataTable dt = null;
            db.ExecuteQuery("SELECT DCCNDC FROM MSDCC", ref dt);
            // INTEGER values come back as long.
            Assert.Equal(7L, dt.Rows[0][0]);
        }
    }
}
