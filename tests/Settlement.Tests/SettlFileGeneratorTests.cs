/*
 * These tests run SettlFileGenerator.Gen_Settl and ConfigReader against the database and the
 * SettlProcessor config folder under the repository root. The generator tests seed rows for their
 * own dates and check the return code, the message, the file written under /tmp and the
 * gl_file_name set on the rows. The failure tests point the generator at a temporary folder
 * holding broken stored-procedure configuration and check that the output file is not left locked.
 * The ConfigReader tests check the parameter arrays LoadSPConfiguration builds, and that it
 * returns false when the lists in an entry do not line up.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using SettlProcessor;
using Xunit;

namespace Settlement.Tests
{
    public class SettlFileGeneratorTests
    {
        private static readonly string ConfigDir = Path.Combine(TestDb.Root, "SettlProcessor", "config");

        [Fact]
        public void Gen_Settl_WritesTheApprovedEntriesBetweenHeaderAndTrailer()
        {
            // Clearing the date first lets the test run again on the same database.
            TestDb.Exec("DELETE FROM mada_settl_entry WHERE settl_date = '240131'");
            // Two rows carry cs_gl_code '002' and one carries '001'; only the two '002' rows are
            // expected in the file and marked with its name.
            TestDb.Exec("INSERT INTO mada_settl_entry (settl_date, file_number, event_code, description, gl_account, branch_code, debit_amt, credit_amt, status, auto_entry, cs_gl_code) VALUES " +
                "('240131', 7, 'EV01', 'MADA POS', '1100200', '001', 1500.25, 0, 'Entered', 'Y', '002'), " +
                "('240131', 7, 'EV02', 'MADA FEES', '4400100', '001', 0, 12.50, 'Entered', 'Y', '002'), " +
                "('240131', 7, 'EV03', 'NOT APPROVED', '4400100', '001', 0, 9.00, 'Entered', 'Y', '001')");
            // Deleting the output first makes sure the lines read below come from this run.
            File.Delete("/tmp/MADA_SETTL_20240131.TXT");

            string msg;
            int code = new SettlFileGenerator().Gen_Settl(ConfigDir, "MADA", "240131", out msg);

            Assert.Equal(0, code);
            Assert.Equal("Process Completed Successfully!!", msg);
            // Amounts are written with two decimals (0 becomes 0.00), SAR is inserted as the sixth
            // field, and the description comes last.
            Assert.Equal(new[] {
                "STLH58884520240131",
                "240131|7|EV01|1100200|001|SAR|1500.25|0.00|MADA POS",
                "240131|7|EV02|4400100|001|SAR|0.00|12.50|MADA FEES",
                "STLT5888452024013100000002" }, File.ReadAllLines("/tmp/MADA_SETTL_20240131.TXT"));
            Assert.Equal(2L, TestDb.Scalar("SELECT count(*) FROM mada_settl_entry WHERE settl_date = '240131' AND gl_file_name = 'MADA_SETTL_20240131.TXT'"));
            // The '001' row is neither written nor marked, so its gl_file_name stays null.
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM mada_settl_entry WHERE settl_date = '240131' AND gl_file_name IS NULL"));
        }

        [Fact]
        public void Gen_Settl_GivesMinusTwoWhenTheFetchFails()
        {
            string msg;
            // No rows are seeded for 240229 in this class; the test expects -2 and the fetch error
            // message.
            int code = new SettlFileGenerator().Gen_Settl(ConfigDir, "MADA", "240229", out msg);

            Assert.Equal(-2, code);
            Assert.Equal("There is error in fetching the settlement entries, please refer to database logs", msg);
        }

        [Fact]
        public void Gen_Settl_FailsAndReleasesTheFileWhenTheFetchCannotRun()
        {
            // Each run gets a folder with a random name, holding an ERROR_LOG subfolder and a copy
            // of the main settings file.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "settl_gen_" + Path.GetRandomFileName())).FullName;
            Directory.CreateDirectory(Path.Combine(dir, "ERROR_LOG"));
            File.Copy(Path.Combine(ConfigDir, "SettlProcessor_Config.xml"), Path.Combine(dir, "SettlProcessor_Config.xml"));
            string msg;

            // A root element with no entries leaves no procedure configuration to load, and
            // Gen_Settl is expected to return -2.
            File.WriteAllText(Path.Combine(dir, "MADA_Settl_DB_Config.xml"), "<EvlevexDBCfg/>");
            Assert.Equal(-2, new SettlFileGenerator().Gen_Settl(dir, "MADA", "240301", out msg));
            // Opening with FileShare.None succeeds only when no other handle is open on the output
            // file, which checks that the failed run released it.
            File.Open("/tmp/MADA_SETTL_20240301.TXT", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            // This is the real configuration with the fetch procedure renamed to one the database
            // lacks, a second failure path followed by the same release check.
            File.WriteAllText(Path.Combine(dir, "MADA_Settl_DB_Config.xml"), File.ReadAllText(Path.Combine(ConfigDir, "MADA_Settl_DB_Config.xml")).Replace("MADA_SETTL.FETCH_ENTRIES", "MADA_SETTL.NO_SUCH_FETCH"));
            Assert.Equal(-2, new SettlFileGenerator().Gen_Settl(dir, "MADA", "240301", out msg));
            File.Open("/tmp/MADA_SETTL_20240301.TXT", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void LoadSPConfiguration_ChecksItsLists()
        {
            ConfigReader reader = new ConfigReader(ConfigDir, "MADA");
            string proc;
            string[,] inParams, outParams;

            // The JObject supplies v_file_name; column 2 of inParams holds values, so row 1 gets
            // "F.TXT" and row 0, with no value supplied, gets "".
            Assert.True(reader.LoadSPConfiguration(ConfigDir, "MADA", new JObject { { "v_file_name", "F.TXT" } }, "update_settl_file_name", out proc, out inParams, out outParams));
            Assert.Equal("MADA_SETTL.UPDATE_FILE_NAME", proc);
            Assert.Equal("F.TXT", inParams[1, 2]);
            Assert.Equal("", inParams[0, 2]);
            Assert.Equal("P_STATUS", outParams[0, 0]);

            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "settl_cfg_" + Path.GetRandomFileName())).FullName;
            Directory.CreateDirectory(Path.Combine(dir, "ERROR_LOG"));
            // NOPARAMS has no parameter lists, MISMATCH names two in-parameters but gives one
            // type, and NAMESONLY gives names with no types or values.
            File.WriteAllText(Path.Combine(dir, "MADA_Settl_DB_Config.xml"),
                "<EvlevexDBCfg><NOPARAMS><ObjectName>PKG.NOPARAMS</ObjectName></NOPARAMS>" +
                "<MISMATCH><ObjectName>PKG.M</ObjectName><InParameterNames>A,B</InParameterNames><InParameterTypes>VarChar</InParameterTypes>" +
                "<InParameterValues>A,B</InParameterValues><InParameterDefValues>,</InParameterDefValues><OutParameterNames>X</OutParameterNames><OutParameterTypes>VarChar</OutParameterTypes></MISMATCH>" +
                "<NAMESONLY><ObjectName>PKG.N</ObjectName><InParameterNames>A</InParameterNames></NAMESONLY></EvlevexDBCfg>");

            Assert.True(new ConfigReader(dir, "MADA").LoadSPConfiguration(dir, "MADA", null, "NOPARAMS", out proc, out inParams, out outParams));
            Assert.Null(inParams);
            // A reader built for ConfigDir still finds NOPARAMS, which exists only in the
            // temporary file, so the folder passed to the call decides which file is read.
            Assert.True(reader.LoadSPConfiguration(dir, "MADA", null, "NOPARAMS", out proc, out inParams, out outParams));
            Assert.Null(inParams);
            // MISMATCH and NAMESONLY both return false because their lists disagree in length or
            // are missing.
            Assert.False(new ConfigReader(dir, "MADA").LoadSPConfiguration(dir, "MADA", null, "MISMATCH", out proc, out inParams, out outParams));
            Assert.False(new ConfigReader(dir, "MADA").LoadSPConfiguration(dir, "MADA", null, "NAMESONLY", out proc, out inParams, out outParams));
        }

        [Fact]
        public void Load_ReadsTheSettingsAndRefusesAMissingFile()
        {
            ConfigReader reader = new ConfigReader(ConfigDir, "MADA");

            // Load returns true and fills DBName, FetchSPName and GenHeaderFooter from the XML; a
            // missing file gives false instead of an exception.
            Assert.True(reader.Load(Path.Combine(ConfigDir, "SettlProcessor_Config.xml")));
            Assert.Equal("backoffice", reader.DBName);
            Assert.Equal("FETCH_SETTL_ENTRIES", reader.FetchSPName);
            Assert.Equal("VELDELOR_STD", reader.GenHeaderFooter);
            Assert.False(reader.Load(Path.Combine(ConfigDir, "missing.xml")));
        }
    }
}
