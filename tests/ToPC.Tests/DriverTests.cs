/*
 * Exercises cDriver against the back-office database that TestEnvironment prepares, through the
 * static state that cDatabase shares. The constructor connects and reseeds four back-office tables
 * before every test. Each test then loads parameters, salesmen or documents into cDatabase and
 * checks what cDriver returns for the current user and terminal. The run-log test writes log rows
 * under a fresh stamp, reads them back through Drv_GetLogs, and then checks the DRVRUN row
 * directly.
 */
using System.Data;
using System.Linq;
using MSSDatabase;
using MSSDriver;
using Xunit;

namespace ToPC.Tests
{
    /// <summary>
    /// Belongs to the "Database" collection, whose definition disables parallel runs, because these
    /// tests change cDatabase's static fields (sUser, iSyncTerminal, iLogOrder, parameters) and
    /// share one set of database files.
    /// </summary>
    [Collection("Database")]
    public class DriverTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test; the deletes
        /// come before the inserts so that seeded keys never collide with rows from an earlier
        /// test.
        /// </summary>
        public DriverTests()
        {
            // The empty call makes TestEnvironment's static constructor run first, so MSSBO.INI
            // and the databases exist before BO_Connect reads them.
            TestEnvironment.Init();
            string sMsg = "";
            Assert.True(cDatabase.BO_Connect(ref sMsg), sMsg);
            foreach (string sSql in new[]
            {
                "DELETE FROM BOMSCFG", "DELETE FROM MSUSR", "DELETE FROM MSVND", "DELETE FROM MSDOC",
                "INSERT INTO BOMSCFG VALUES ('ToPC', 'CFGERPCode', '3'), ('ToPC', 'CFGNotActive', '1'), ('ToPC', 'CFGStopOnError', '1'), ('Company', 'Name', 'Empresa')",
                "INSERT INTO MSVND VALUES ('V1', 'Rui Sousa', 'rui@example.com', 'A1')",
                "INSERT INTO MSUSR VALUES ('rui', 'Rui', 'V1', '', 0), ('ana', 'Ana', 'V1', '', 9), ('semvnd', 'Sem', '', '', 0)",
                "INSERT INTO MSDOC VALUES ('FT', 'Fatura', '3'), ('RE', 'Recibo', '4')"
            })
                Assert.True(cDatabase.BO_RunQryNoResult(sSql, out sMsg), sMsg);
        }

        [Fact]
        public void RunLog_WrittenInItsThreeFormsAndReadBackForTheEmail()
        {
            // sMsg starts as "x" so the check after the first pAddLog shows that the call clears
            // it. The stamp is 16 GUID hex digits, which keeps this run's rows apart from any
            // others.
            string sMsg = "x", sStamp = System.Guid.NewGuid().ToString("N").Substring(0, 16);
            cDatabase.LogTypes eMask = cDatabase.LogTypes.Critical | cDatabase.LogTypes.Error | cDatabase.LogTypes.Warning | cDatabase.LogTypes.Diagnostic;
            int iOrder = cDatabase.iLogOrder;

            cDriver.pAddLog(4, sStamp, "Início", "", "", cDatabase.LogStatus.Done, 0, eMask, ref sMsg);
            Assert.Equal("", sMsg);
            // ^ binds tighter than |, so this mask is eMask without Diagnostic, plus Information.
            cDriver.pAddLog(4, sStamp, "RETRY_TOPC", "OK", "", cDatabase.LogStatus.Done, 0, eMask ^ cDatabase.LogTypes.Diagnostic | cDatabase.LogTypes.Information, ref sMsg);
            cDriver.pAddLog(4, sStamp, "MyMSS", "", "", cDatabase.LogStatus.SUCCESS, 0, eMask ^ cDatabase.LogTypes.Diagnostic, ref sMsg);
            cDriver.pAddLog(4, sStamp, "Informação", "", "", cDatabase.LogStatus.eInfo, 0, eMask, ref sMsg, "", "", "", 0, 0);
            cDriver.pAddLog(4, sStamp, "Documento", "", "", cDatabase.LogStatus.eNew, iOrder, eMask, ref sMsg, "2026", "FT", "A", 7);
            cDriver.pSetLogStatus(sStamp, cDatabase.LogStatus.Error, "Falhou a linha", "\u0002A|DCC\u0003", ref sMsg);
            Assert.Equal("", sMsg);
            // Together, the five pAddLog calls and pSetLogStatus advance the shared iLogOrder by
            // exactly five.
            Assert.Equal(iOrder + 5, cDatabase.iLogOrder);

            Assert.True(cDatabase.Drv_GetLogs(sStamp, "log"));
            // The "Informação" entry does not come back in this read. The message set by
            // pSetLogStatus appears as the fifth row with status 1, Done and SUCCESS read back as
            // 0, and eNew reads back as 2.
            Assert.Equal(new[] { "0 Início", "0 RETRY_TOPC", "0 MyMSS", "2 Documento", "1 Falhou a linha" }, cDatabase.tLogs.Rows.Cast<DataRow>().Select(dr => dr["LOGSTS"] + " " + dr["LOGMSG"]));

            cDriver.pSetSalesmanLogStatus(sStamp, cDatabase.LogStatus.Done, ref sMsg);
            DataTable dt = null;
            cDatabase.Drv_Database.ExecuteQuery("SELECT RUNSTS, RUNERR, RUNTRF FROM DRVRUN WHERE RUNSTP = '" + sStamp + "'", ref dt);
            // After pSetSalesmanLogStatus(Done), RUNSTS is 0, but RUNERR and RUNTRF still hold the
            // message and the transfer text given to pSetLogStatus.
            Assert.Equal("0|Falhou a linha|\u0002A|DCC\u0003", string.Join("|", dt.Rows[0].ItemArray));
        }

        [Fact]
        public void BackOfficeParametersSalesmenAndDocuments()
        {
            string sMsg = "";
            cDriver.pLoadBOConfigs(ref sMsg);
            Assert.Equal("3", cDatabase.pGetParValue("CFGERPCode"));
            // Only rows of the 'ToPC' section become parameters here, so the 'Company' row's Name
            // reads back as "".
            Assert.Equal("", cDatabase.pGetParValue("Name"));

            cDriver.pLoadSalesman(ref sMsg);
            cDatabase.iSyncTerminal = 4;
            cDatabase.sUser = "rui";
            Assert.Equal("V1", cDriver.pGetCodeCurrentSalesmanBY(ref sMsg));
            Assert.Equal("rui@example.com", cDriver.pGetCurrentSalesmanByTerm(ref sMsg)["VNDEML"]);
            Assert.Equal("", sMsg);

            cDatabase.sUser = "ana";
            // ana's MSUSR row has 9 where rui's has 0; on terminal 4 the lookup yields null and a
            // message that names the terminal.
            Assert.Null(cDriver.pGetCurrentSalesmanByTerm(ref sMsg));
            Assert.Contains("terminal 4", sMsg);

            cDatabase.sUser = "semvnd";
            // semvnd has an empty salesman code: the code lookup returns "" without an error, yet
            // the full salesman row is not found.
            Assert.Equal("", cDriver.pGetCodeCurrentSalesmanBY(ref sMsg));
            Assert.Equal("", sMsg);
            Assert.Null(cDriver.pGetCurrentSalesmanByTerm(ref sMsg));
            Assert.NotEqual("", sMsg);

            cDriver.pLoadDocuments(ref sMsg);
            Assert.Equal("3", cDriver.pGetDocumentByMSSCode("FT", out sMsg)["DOCCateg"]);
            // An unknown document code gives null, and the message names the code.
            Assert.Null(cDriver.pGetDocumentByMSSCode("XX", out sMsg));
            Assert.Contains("XX", sMsg);
        }

        [Fact]
        public void DriverParameters_LoadedOverTheBackOfficeAndTheDefaults()
        {
            string sMsg = "";
            cDriver.pLoadBOConfigs(ref sMsg);
            // The driver parameters load on top of the back-office ones: CFGStopOnError keeps its
            // back-office 1, CFGTimeWaitToPC falls back to "0", and an unknown name gives "".
            cDatabase.pLoadDriverConfigs(ref sMsg);
            Assert.Equal("", sMsg);
            Assert.Equal("1", cDatabase.pGetParValue("CFGStopOnError"));
            Assert.Equal("0", cDatabase.pGetParValue("CFGTimeWaitToPC"));
            Assert.Equal("", cDatabase.pGetParValue("CFGNoSuchParameter"));

            // DRVPAR rows override the back office after a reload, and the lowercase "cfgidioma"
            // at 101 still finds CFGIdioma, so the name lookup ignores case.
            cDatabase.Drv_Database.ExecuteNonQuery("INSERT OR REPLACE INTO DRVPAR VALUES ('CFGIdioma', '2'), ('CFGStopOnError', '0')");
            cDriver.pLoadBOConfigs(ref sMsg);
            cDatabase.pLoadDriverConfigs(ref sMsg);
            Assert.Equal("0", cDatabase.pGetParValue("CFGStopOnError"));
            Assert.Equal("Visits", MSSDefinitions.cDefinitions.pGetTableDesc("VIS", int.Parse(cDatabase.pGetParValue("cfgidioma"))));
            // The constructor does not reset DRVPAR, so it is emptied here so that later tests see
            // the defaults again.
            cDatabase.Drv_Database.ExecuteNonQuery("DELETE FROM DRVPAR");
        }

        [Fact]
        public void CheckKeywords_ReplacesSalesmanAndTerminalValues()
        {
            string sMsg = "";
            cDriver.pLoadSalesman(ref sMsg);
            cDatabase.sUser = "rui";
            cDatabase.iSyncTerminal = 0;
            DataRow drSalesman = cDriver.pGetCurrentSalesmanByTerm(ref sMsg);

            // [TERMINAL] takes the terminal argument (12), not iSyncTerminal. [VNDNOM] and
            // [VNDCOD] come from the salesman row and go in unquoted when both flags are false.
            Assert.Equal("Vendas de Rui Sousa (V1) no terminal 12", cDriver.pCheckKeywords(drSalesman, "Vendas de [VNDNOM] ([VNDCOD]) no terminal [TERMINAL]", "ART", 1, 1, 12, false, false));
            // With both trailing flags true, the value is written as a quoted string ('V1').
            Assert.Equal("EXEC p 'V1'", cDriver.pCheckKeywords(drSalesman, "EXEC p [USRVND]", "", 0, 0, 12, true, true));
            Assert.Equal("Sem palavras-chave", cDriver.pCheckKeywords(drSalesman, "Sem palavras-chave", "", 0, 0, 12, false, false));
        }
    }
}
