/*
 * Sets up the shared environment: the static constructor runs once, on the first use of
 * TestEnvironment. It writes MSSBO.INI next to the test binaries, creates four SQLite databases in
 * a temp folder from the Data scripts, connects the definitions database, and loads the MS51
 * version tables and field definitions into cDefinitions' static tables. The order matters: the
 * INI must exist before BO_IniRead, and the definitions file before Def_Connect. Init is empty;
 * calling it forces that constructor to run.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using MSSDatabase;
using MSSDefinitions;
using SQLiteUtils;
using Xunit;

namespace ToPC.Tests
{
    /// <summary>
    /// Tests in this collection never run in parallel with other tests, since they share static
    /// state and files.
    /// </summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    // MSSBO.INI ao lado do programa (aqui, dos testes), a apontar para bases de dados numa pasta temporária;
    // as definições MS51 são carregadas como em pConnectAndLoadConfigurations.
    public static class TestEnvironment
    {
        /// <summary>
        /// A new folder is created for each run; nothing in this class deletes it.
        /// </summary>
        public static readonly string sFolder = Directory.CreateTempSubdirectory("topc").FullName;
        public static readonly string sIniFile = Path.Combine(AppContext.BaseDirectory, "MSSBO.INI");
        public const string sPassword = "chave-dos-testes";

        static TestEnvironment()
        {
            // "" writes every key, giving a complete INI.
            WriteIni("");
            string sMsg = "";
            Assert.True(cDatabase.BO_IniRead(ref sMsg), sMsg);
            CreateDatabase(Path.Combine(sFolder, "MSSDefinitions.sdf"), "MSSDefinitions.sql", "");
            CreateDatabase(Path.Combine(sFolder, "bo.db"), "MSSBackOffice.sql", "");
            CreateDatabase(Path.Combine(sFolder, "erp.db"), "MSSStandard.sql", "");
            // erp.db and std.db are built from the same script.
            CreateDatabase(Path.Combine(sFolder, "std.db"), "MSSStandard.sql", "");
            Assert.True(cDatabase.Def_Connect("definições"));
            cDefinitions.pLoadMSSVersions(cDatabase.Def_Database);
            // Picks the MS51 row; the [0] index throws if no such version was loaded.
            cDatabase.drCurrentVersion = new DataView(cDefinitions.dtMSSVersions, "VSVersion = 'MS51'", "", DataViewRowState.CurrentRows)[0];
            cDefinitions.pLoadVersionTables(cDatabase.Def_Database, cDatabase.drCurrentVersion.Row);
            cDefinitions.pLoadFieldsDefs(cDatabase.Def_Database, cDatabase.drCurrentVersion.Row);
        }

        public static void Init()
        {
        }

        public static string Odbc(string sFile)
        {
            return "Driver=SQLite3;Database=" + Path.Combine(sFolder, sFile);
        }

        // MSSBO.INI sem a chave sMissingKey ("" = completo).
        public static void WriteIni(string sMissingKey)
        {
            string[] aLines =
            {
                "[MSSBO]", "BOConnection=" + Odbc("bo.db"), "SyncroPath=" + sFolder, "MISPath=" + sFolder, "Language=14",
                "EncryptionPassword=" + sPassword, "DriverDatabase=" + Path.Combine(sFolder, "MSSDriver.sdf"),
                "DefinitionsDatabase=" + Path.Combine(sFolder, "MSSDefinitions.sdf")
            };
            // With "" every line passes the || test; otherwise only the line starting with that
            // key and "=" is dropped, e.g. WriteIni("MISPath") leaves seven of the eight lines.
            File.WriteAllLines(sIniFile, aLines.Where(s => !s.StartsWith(sMissingKey + "=") || sMissingKey == ""));
        }

        // Cria um .sdf a partir de um dos scripts que vão com o programa (Data/*.sql).
        public static void CreateDatabase(string sFile, string sScript, string sKey)
        {
            cSQLiteDatabase db = new cSQLiteDatabase();
            Assert.True(db.OpenDatabase(sFile, cSQLiteDatabase.eOpenMode.OpenReadWrite, sKey), db.GetErrorMsg());
            // Scripts are read from the Data folder beside the test binaries.
            Assert.True(db.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", sScript))), db.GetErrorMsg());
            db.CloseDatabase();
        }

        public static DataView Fields(string sTable)
        {
            // The view keeps the MS51 field definitions of one table, ordered by FDIdx.
            return new DataView(cDefinitions.dtFieldsDefs, "FDVersion = 'MS51' AND FDTableID = '" + sTable + "'", "FDIdx", DataViewRowState.CurrentRows);
        }
    }
}
