/*
 * xUnit tests that drive the static cDatabase and cDefinitions helpers against real files. They
 * cover TRF text lines written and then parsed back, transfer .sdf databases read both plain and
 * encrypted, INSERT statements built for the ERP, standard, backoffice and terminal schemas, and
 * the backoffice ini check. Each test builds its own rows or databases and uses Guid-named files
 * where it needs a new database. All of them share cDatabase's static parameters and connections,
 * so they must not run at the same time. The INSERT tests append by hand the trailing values that
 * each caller adds after the definition fields, so a change in the column count shows up as a
 * failing statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MSSDatabase;
using MSSDefinitions;
using MSSDUtils;
using SQLiteUtils;
using Xunit;

namespace ToPC.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, never in parallel, which these
    /// tests need because they change shared static state such as CFGERPConnection, the open ERP,
    /// STD and BO connections and the ini.
    /// </summary>
    [Collection("Database")]
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so Init runs before every test.
        /// </summary>
        public DatabaseTests()
        {
            TestEnvironment.Init();
        }

        static DataRow DclRow(DataTable dt, decimal dNDC, string sArt)
        {
            DataRow dr = dt.NewRow();
            dr["DCLEXR"] = "2026"; dr["DCLTPD"] = "FT"; dr["DCLSER"] = "A"; dr["DCLNDC"] = dNDC; dr["DCLLIN"] = 1m;
            dr["DCLART"] = sArt; dr["DCLQTD"] = 2.5m; dr["DCLPRC"] = 10m;
            return dr;
        }

        [Fact]
        public void TextTRFLine_ReadBackAsPLoadTRFDoes()
        {
            DataView dv = TestEnvironment.Fields("DCL");
            DataTable dtSource = cDefinitions.pCreateTableStructure(dv, "DCL", "1", false);
            // Two lines with the same key, article A1 first and A2 second, each ended by CRLF.
            string sFile = cDatabase.pCreateTRFLine(dv, "A", "DCL", DclRow(dtSource, 12m, "A1"), 1, false) + "\r\n"
                         + cDatabase.pCreateTRFLine(dv, "A", "DCL", DclRow(dtSource, 12m, "A2"), 1, false) + "\r\n";

            DataTable dt = cDefinitions.pCreateTableStructure(dv, "DCL", "1", false);
            // FILEPOS is added last, so the column loop below stops at Count - 1 and never fills
            // it from the line.
            dt.Columns.Add("FILEPOS");
            int filePos = 0, lastPos = 0;
            // The loop ends when fGetLine returns "", after the last CRLF-ended line.
            for (string searchStr = cUtils.fGetLine(sFile, ref filePos, ref lastPos, false); searchStr != ""; searchStr = cUtils.fGetLine(sFile, ref filePos, ref lastPos, false))
            {
                Assert.Equal("DCL", searchStr.Substring(3, 3));
                // The fields start at offset 7 and end at the sMSSETX marker. Field j+1 of that
                // text, split on sMSSSEP, fills column j, so the TRF field order must match the
                // column order from pCreateTableStructure.
                string sData = searchStr.Substring(7, searchStr.IndexOf(cStrings.sMSSETX) - 7);
                DataRow rLine = dt.NewRow();
                for (int j = 0; j < dt.Columns.Count - 1; j++)
                {
                    // Decimal columns are parsed, for example DCLNDC 12 and DCLQTD 2.5, and the
                    // other columns stay as text.
                    if (dt.Columns[j].DataType.ToString() == "System.Decimal")
                        rLine[j] = cConversions.sysStringToDecimal(cStrings.sysExtractString(sData, j + 1, cStrings.sMSSSEP));
                    else
                        rLine[j] = cStrings.sysExtractString(sData, j + 1, cStrings.sMSSSEP);
                }
                rLine["FILEPOS"] = filePos;
                // A later line with the same key replaces the earlier one. Delete on a row still
                // in the Added state removes it from the table, so the Add that follows does not
                // break the key constraint; here the A2 line replaces A1.
                object[] aKeys = dt.PrimaryKey.Select(dc => rLine[dc]).ToArray();
                dt.Rows.Find(aKeys)?.Delete();
                dt.Rows.Add(rLine);
            }

            DataRow dr = dt.Rows.Find(new object[] { "2026", "FT", "A", 12m, 1m });
            Assert.Equal(5, dt.PrimaryKey.Length);
            Assert.Equal("A2", dr["DCLART"]);
            Assert.Equal(2.5m, dr["DCLQTD"]);
            // The surviving row's FILEPOS must equal the first sMSSSTX found from index 1 on,
            // which is where the A2 record begins.
            Assert.Equal(sFile.IndexOf(cStrings.sMSSSTX, 1), int.Parse(dr["FILEPOS"].ToString()));
        }

        [Fact]
        public void TransferSdf_ReadAsPLoadSDFDoes_PlainAndEncrypted()
        {
            // The same steps run on a plain file and then on one created with
            // TestEnvironment.sPassword.
            foreach (bool bEncrypted in new[] { false, true })
            {
                string sFile = Path.Combine(TestEnvironment.sFolder, (bEncrypted ? "E" : "") + "TRF_B_A_" + Guid.NewGuid().ToString("N") + ".sdf");
                TestEnvironment.CreateDatabase(sFile, "MSS_DataBase.sql", bEncrypted ? TestEnvironment.sPassword : "");
                Assert.True(cDatabase.Trf_Connect(sFile, "trf", bEncrypted, false));
                // The order of insertion fixes the rowids: NDC 2 gets rowid 1, NDC 1 rowid 2 and
                // NDC 3 rowid 3, with DCCST3 set to NULL, 'I' and '' respectively.
                cDatabase.Trf_Database.ExecuteNonQuery("INSERT INTO MSDCC (DCCEXR, DCCTPD, DCCSER, DCCNDC, DCCDTA, DCCHOR, DCCST3) VALUES ('2026','FT','A',2,'20260315','100000',NULL), ('2026','FT','A',1,'20260314','100000','I'), ('2026','FT','A',3,'20260313','100000','')");

                List<string> aRead = new List<string>();
                foreach (bool bLoadAfterERP in new[] { false, true })
                {
                    DataTable dtLocalTable = cDefinitions.pCreateTableStructure(TestEnvironment.Fields("DCC"), "DCC", "1", false);
                    string sTemp = cDefinitions.pGetTableFieldsListQuery("DCC");
                    // Without bLoadAfterERP, rows whose DCCST3 is 'I' are left out. The ifnull
                    // keeps the NULL row, which a plain <> 'I' would drop because NULL <> 'I' is
                    // not true in SQL.
                    string sWhere = bLoadAfterERP ? " WHERE 1 = 1 " : " WHERE ifnull(DCCST3, '') <> 'I' ";
                    // Filling the table built from the definitions keeps DCCNDC decimal, as the
                    // next assert checks, and rowid is read back as FILEPOS.
                    Assert.True(cDatabase.Trf_Database.ExecuteQuery("Select " + sTemp + ", DCCST3, rowid as FILEPOS From MSDCC" + sWhere + "ORDER BY DCCDTA, DCCHOR", ref dtLocalTable), cDatabase.Trf_Database.GetErrorMsg());
                    Assert.Equal(typeof(decimal), dtLocalTable.Columns["DCCNDC"].DataType);
                    aRead.Add(string.Join(",", dtLocalTable.Rows.Cast<DataRow>().Select(dr => dr["DCCNDC"] + "@" + dr["FILEPOS"])));
                }
                // Worked through: ordered by DCCDTA, the filtered read gives NDC 3 (20260313,
                // rowid 3) then NDC 2 (20260315, rowid 1), so "3@3,2@1". The unfiltered read adds
                // NDC 1 (20260314, rowid 2) between them.
                Assert.Equal(new[] { "3@3,2@1", "3@3,1@2,2@1" }, aRead);
                cDatabase.Trf_Database.CloseDatabase();

                // An encrypted file must refuse a connection made with the encryption flag off.
                if (bEncrypted)
                    Assert.False(cDatabase.Trf_Connect(sFile, "trf", false, false));
            }
        }

        [Fact]
        public void InsertSql_ErpStdAndBackOfficeForms_MatchTheValuesTheCallersAppend()
        {
            string sMsg = "";
            DataView dv = TestEnvironment.Fields("DIA");
            string sFields = "'20260315', '090000', '20260315', '180000', 100, 250, 'obs'";

            // RunToPcBdsql no ERP (CFGERPCode 3): campos, vendedor, 'N', sinal e terminal, numa transacção.
            cDatabase.pSetParValue("CFGERPConnection", TestEnvironment.Odbc("erp.db"));
            Assert.True(cDatabase.ERP_Connect(ref sMsg), sMsg);
            // With the first flag true, the statement takes the fields, the salesman, 'N', a sign
            // and a terminal, and the test expects iColCount 2 for DIA.
            string sQry = cDefinitions.Construct_INSERT_SQL(dv, "DIA", out int iColCount, true, false, false, "", "");
            Assert.Equal(2, iColCount);
            Assert.True(cDatabase.ERP_BeginTransaction(out sMsg));
            // This row is committed with salesman V1, 'N', an empty sign and terminal 7.
            Assert.True(cDatabase.ERP_RunQryNoResult(string.Format(sQry, sFields + ", 'V1', 'N'" + ", '', 7"), ref sMsg), sMsg);
            Assert.True(cDatabase.ERP_CommitTransaction(out sMsg));
            Assert.True(cDatabase.ERP_BeginTransaction(out sMsg));
            // The second insert, at hour 100000, is rolled back, so it must not appear in MSDIA.
            Assert.True(cDatabase.ERP_RunQryNoResult(string.Format(sQry, sFields.Replace("090000", "100000") + ", 'V1', 'N', '', 7"), ref sMsg));
            cDatabase.ERP_RollBackTransaction();
            // Without the sign and terminal the value list is shorter than the column list, so the
            // statement must fail.
            Assert.False(cDatabase.ERP_RunQryNoResult(string.Format(sQry, sFields + ", 'V1', 'N'"), ref sMsg));
            DataTable dt = cDatabase.ERP_RunQryWithResult("SELECT DIATERM, DIASYNCR FROM MSDIA", out sMsg);
            // Only the committed row remains: terminal 7 with DIASYNCR 'N'.
            Assert.Equal("7|N", string.Join(";", dt.Rows.Cast<DataRow>().Select(dr => dr[0] + "|" + dr[1])));
            cDatabase.ERP_Disconnect(ref sMsg);
            // Disconnecting must clear ERP_OdbcDatabase.
            Assert.Null(cDatabase.ERP_OdbcDatabase);

            // Base standard sem terminal: campos, vendedor e 'N'; uma transacção confirmada e outra anulada.
            cDatabase.pSetParValue("CFGSTDConnection", TestEnvironment.Odbc("std.db"));
            Assert.True(cDatabase.STD_Connect(ref sMsg), sMsg);
            // With the first flag false there are no sign or terminal columns, so the values end
            // with the salesman and 'N'.
            sQry = cDefinitions.Construct_INSERT_SQL(dv, "DIA", out iColCount, false, false, false, "", "");
            // The first pass commits and the second rolls back, so MSDIA must hold exactly one
            // row.
            foreach (bool bCommit in new[] { true, false })
            {
                Assert.True(cDatabase.STD_BeginTransaction(ref sMsg));
                Assert.True(cDatabase.STD_RunQryNoResult(string.Format(sQry, sFields + ", 'V1', 'N'"), ref sMsg), sMsg);
                if (bCommit)
                    Assert.True(cDatabase.STD_CommitTransaction(ref sMsg));
                else
                    cDatabase.STD_RollBackTransaction();
            }
            cDatabase.STD_Disconnect(ref sMsg);
            cSQLiteDatabase dbStd = new cSQLiteDatabase();
            dbStd.OpenDatabase(Path.Combine(TestEnvironment.sFolder, "std.db"), cSQLiteDatabase.eOpenMode.OpenReadWrite);
            DataTable dtStd = null;
            dbStd.ExecuteQuery("SELECT count(*) FROM MSDIA", ref dtStd);
            dbStd.CloseDatabase();
            // SQLite returns count(*) as Int64, hence 1L.
            Assert.Equal(1L, dtStd.Rows[0][0]);

            // SyncTransferToPc no backoffice: campos, 'N' e terminal destino.
            Assert.True(cDatabase.BO_Connect(ref sMsg), sMsg);
            Assert.True(cDatabase.BO_BeginTransaction(ref sMsg));
            // With the second flag true, the values end with 'N' and the target terminal, with no
            // salesman.
            string sBO = cDefinitions.Construct_INSERT_SQL(TestEnvironment.Fields("DCP"), "DCP", out iColCount, false, true, false, "", "");
            Assert.True(cDatabase.BO_RunQryNoResult(string.Format(sBO, "'2026', 'FT', 'A', 1, 1, 'NU', 10.5, '', ''" + ",'N'," + 7), out sMsg), sMsg);
            Assert.True(cDatabase.BO_Commit(ref sMsg));
            // A rollback after the commit must still report success and must not undo the
            // committed row, as the count below checks.
            Assert.True(cDatabase.BO_Rollback(ref sMsg));
            Assert.Equal("1", cDatabase.BO_RunQryWithResult("SELECT count(*) FROM MSDCP WHERE DCPTERM = 7", out sMsg).Rows[0][0].ToString());
            // A query on a missing table returns null and puts an error naming the table in sMsg.
            Assert.Null(cDatabase.BO_RunQryWithResult("SELECT * FROM MSNONE", out sMsg));
            Assert.Contains("MSNONE", sMsg);
        }

        [Fact]
        public void InsertSql_TerminalForms_RunOnTheTerminalSchema()
        {
            string sFile = Path.Combine(TestEnvironment.sFolder, "print_" + Guid.NewGuid().ToString("N") + ".sdf");
            TestEnvironment.CreateDatabase(sFile, "MSS_DataBase.sql", "");
            cSQLiteDatabase db = new cSQLiteDatabase();
            db.OpenDatabase(sFile, cSQLiteDatabase.eOpenMode.OpenReadWrite);

            // Exportação MyMSS (reporting): campos e 'N'.
            int iKeys = 0;
            // This overload takes the four TEM fields plus 'N', and iKeys comes back 2.
            string sSql = cDefinitions.Construct_INSERT_SQL(TestEnvironment.Fields("TEM"), "TEM", ref iKeys, true);
            Assert.True(db.ExecuteNonQuery(string.Format(sSql, "'u', 'SMTP_PORT', '25', ''" + ",'N'")), db.GetErrorMsg());
            Assert.Equal(2, iKeys);

            // CreateAttachmentDocument: a linha lida do backoffice com os campos das definições.
            List<string> aFields = null, aTypes = null;
            cDefinitions.pGetTableFieldsList("CLI", ref aFields, ref aTypes);
            // The columns are qualified with MSCLI. and begin with CLICOD and CLINOM.
            Assert.StartsWith("SELECT MSCLI.CLICOD, MSCLI.CLINOM,", cDefinitions.Construct_SELECT_SQL(aFields, "CLI", true));
            DataTable dtCli = cDefinitions.pCreateTableStructure(TestEnvironment.Fields("CLI"), "CLI", "1", false);
            // The quote in C'1 makes the built INSERT fail unless the value is escaped.
            dtCli.Rows.Add("C'1", "Ana");
            // INSERT OR REPLACE makes the statement repeatable: running it twice in one batch must
            // leave a single row, because the second insert replaces the first by key.
            string sInsert = cDefinitions.Construct_INSERT_SQL(dtCli.Rows[0], aFields, aTypes, "CLI", true, 3, false).Replace("INSERT INTO", "INSERT OR REPLACE INTO") + ";";
            Assert.True(db.ExecuteNonQuery(sInsert + sInsert), db.GetErrorMsg());

            DataTable dt = null;
            db.ExecuteQuery("SELECT CLICOD, CLIST1 FROM MSCLI", ref dt);
            // The single row keeps C'1 intact and has CLIST1 'N'.
            Assert.Equal(("C'1", "N"), (dt.Rows.Cast<DataRow>().Single()[0].ToString(), dt.Rows[0][1].ToString()));
            db.CloseDatabase();
        }

        [Fact]
        public void BOIniRead_FailsOnAMissingKey()
        {
            string sMsg = "";
            try
            {
                // After WriteIni("SyncroPath"), BO_IniRead must fail, name SyncroPath in sMsg and
                // append that message to ToPC_Exceptions.log in the base directory.
                TestEnvironment.WriteIni("SyncroPath");
                Assert.False(cDatabase.BO_IniRead(ref sMsg));
                Assert.Contains("SyncroPath", sMsg);
                Assert.Contains(sMsg, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ToPC_Exceptions.log")));
            }
            finally
            {
                // The finally block writes an ini that BO_IniRead accepts, so later tests in the
                // collection still find a valid one even when an assert above failed.
                TestEnvironment.WriteIni("");
                Assert.True(cDatabase.BO_IniRead(ref sMsg));
            }
        }
    }
}
