/*
 * Runs the card-scheme clearing load against the back-office database. Each test works in its own
 * temporary copy of the sample config folder, so it can write, overwrite or move input files
 * freely. The Parser helper loads MADA_Config.xml for one date, and the file-check, parsing and
 * backup steps share that parser. CSFileJobProcessor supplies file numbers, table moves, job rows
 * and process-log rows. The parsing test follows one input file into insert statements, then the
 * temp table, the main clearing table, the configured stored procedure's transaction table and
 * finally the backup folder, and TestDb reads each stage back.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using BelvoNia;
using EvlevexCSGenParser;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Settlement.Tests
{
    public class ClearingLoaderTests
    {
        private const string ConnectionString = "Data Source=backoffice; User Id=; Password=;";

        // A copy of the sample config folder, so that runs move no tracked file.
        private static string ConfigCopy()
        {
            // The sample lives under TestDb.Root, in BelvoNia/config.
            string source = Path.Combine(TestDb.Root, "BelvoNia", "config");
            string dir = Path.Combine(Path.GetTempPath(), "cs_cfg_" + Path.GetRandomFileName());
            // The empty entry creates the copy's root. Only these subfolders are created, so the
            // copy below works only for sample files at the top or in ERROR_LOG, input or backup.
            foreach (string sub in new[] { "", "ERROR_LOG", "input", "backup" })
                Directory.CreateDirectory(Path.Combine(dir, sub));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                File.Copy(file, dir + file.Substring(source.Length));
            return dir;
        }

        private static CSGenericParser Parser(string dir, string date)
        {
            CSGenericParser parser = new CSGenericParser(dir, date);
            string instId;
            // A failed load stops the test here, before any later step can fail for an unrelated
            // reason. The instId output is not used.
            Assert.True(parser.Load(Path.Combine(dir, "MADA_Config.xml"), out instId));
            return parser;
        }

        [Fact]
        public void Load_CS_StopsAtTheLicenceCheck()
        {
            string msg;
            int code = new EJCSLoader().Load_CS(ConfigCopy(), "240131", "MADA", out msg);

            // With the sample config, Load_CS is expected to end with code -2 and the licence
            // text. The other tests call the parser and job methods directly.
            Assert.Equal(-2, code);
            Assert.Equal("The Product License is tempered or is not valid for this CardScheme!", msg);
        }

        [Fact]
        public void InputFiles_AreFoundInTheRequiredNumberAndCheckedForHealth()
        {
            string dir = ConfigCopy();
            CSGenericParser parser = Parser(dir, "240131");
            int count;
            string[] names;
            string msg;

            // Null temp tables are filtered out, so exactly one transaction record config is
            // expected to name a temp table.
            Assert.Equal(new[] { "MADA_CS_TEMP" }, parser.lstTrnRcs.Select(r => r.strTempTable).Where(t => t != null));
            // The sample copy already holds input/MADA_CLR_240131.TXT, so this passes before the
            // test writes any file.
            Assert.True(parser.checkInputFileExists(out count, out names));
            // Names come back as full paths with backslash separators. Single() also checks that
            // exactly one file was found.
            Assert.Equal("MADA_CLR_240131.TXT", names.Single().Substring(names[0].LastIndexOf('\\') + 1));
            Assert.True(parser.CheckFileHealth(parser.VerifyHealth, out msg));

            // A fresh parser for a date with no file returns false and a count of 0.
            Assert.False(Parser(dir, "240201").checkInputFileExists(out count, out names));
            Assert.Equal(0, count);
            // A second file for the same date is counted too (count 2), yet the check turns false,
            // so exactly one file per date passes.
            File.WriteAllText(Path.Combine(dir, "input", "MADA_CLR_240131_2.TXT"), "H240131\nT00000000\n");
            Assert.False(parser.checkInputFileExists(out count, out names));
            Assert.Equal(2, count);

            // The trailer claims 5 records but only one record line follows the header, giving the
            // 5-against-1 message below.
            File.WriteAllText(Path.Combine(dir, "input", "MADA_CLR_240131.TXT"), "H240131\nD4000123412341234240131000000015000SAR123456TERM0001\nT00000005\n");
            Assert.False(parser.CheckFileHealth(parser.VerifyHealth, out msg));
            Assert.Equal("File MADA_CLR_240131.TXT trailer count 5 differs from its 1 records", msg);
            File.WriteAllText(Path.Combine(dir, "input", "MADA_CLR_240131.TXT"), "");
            Assert.False(parser.CheckFileHealth(parser.VerifyHealth, out msg));
            Assert.Equal("File MADA_CLR_240131.TXT is empty", msg);
        }

        [Fact]
        public void ClearingFile_IsParsedLoadedAndMovedOn()
        {
            string dir = ConfigCopy();
            // Lines: a header, two D records, one X line and a trailer. The second record's auth
            // code holds a single quote, and the statement must carry it into the table intact, as
            // read back below.
            File.WriteAllText(Path.Combine(dir, "input", "MADA_CLR_240131.TXT"),
                "H240131588845\nD4000123412341234240131000000015000SAR123456TERM0001\nX bad line\nD5200987698769876240131000000002550SAR65'321TERM0002\nT00000003\n");
            CSGenericParser parser = Parser(dir, "240131");
            CSFileJobProcessor jobs = new CSFileJobProcessor(dir, ConnectionString, "MADA");
            int count;
            string[] names;
            Assert.True(parser.checkInputFileExists(out count, out names));
            parser.InputFileName = "MADA_CLR_240131.TXT";
            // Later checks filter every table by this sequence number, so rows left by earlier
            // runs do not count.
            parser.iFileNumber = jobs.GetNextFileID(parser.FileNumberSeqName);
            // The temp table is emptied so that only this file's rows move on to the main table.
            Assert.True(jobs.TruncateAnyTable(parser.TempTableName));

            string[] statements = parser.prepareInsertStatements();

            // The X line is the one rejected record. Only slots 1 and 2 carry inserts, one for
            // each D record.
            Assert.Equal(1, parser.iNoOfRejectedRecords);
            Assert.Equal(4, statements.Length);
            Assert.Null(statements[0]);
            Assert.Null(statements[3]);
            StringBuilder block = new StringBuilder("begin ");
            // The block reads "begin <insert 1>;\ncommit;\n<insert 2>;\n end;", so both inserts
            // run in one call.
            block.Append(statements[1] + ";\ncommit;\n").Append(statements[2] + ";\n").Append(" end;");
            int affected;
            Assert.True(jobs.localDB.ExecuteNonQuery(block.ToString(), null, null, out affected));
            Assert.Equal("65'321", TestDb.Scalar("SELECT auth_code FROM mada_cs_temp WHERE card_number = '5200987698769876' AND file_number = @p0", (decimal)parser.iFileNumber));

            Assert.True(jobs.PopulateTableFromTemp(parser.TempTableName, parser.MainTableName));
            Assert.Equal(2L, TestDb.Scalar("SELECT count(*) FROM mada_cs_clearing WHERE file_number = @p0", (decimal)parser.iFileNumber));

            string proc;
            string[,] inParams, outParams;
            // P_FILE_NUMBER is supplied from the JObject. The procedure name and its in and out
            // parameter tables come from the config copy.
            Assert.True(new EJCSLoader().LoadSPConfiguration(dir, "MADA", new JObject { { "P_FILE_NUMBER", parser.iFileNumber } }, parser.FetchSPName, out proc, out inParams, out outParams));
            string response;
            jobs.localDB.GetDataTableFromSP(proc, inParams, outParams, out response);
            Assert.Equal("Successful", outParams[2, 2]);
            // The procedure moves both clearing rows: two appear in mada_cs_txn and none remain in
            // mada_cs_clearing for this file.
            Assert.Equal(2L, TestDb.Scalar("SELECT count(*) FROM mada_cs_txn WHERE file_number = @p0", (decimal)parser.iFileNumber));
            Assert.Equal(0L, TestDb.Scalar("SELECT count(*) FROM mada_cs_clearing WHERE file_number = @p0", (decimal)parser.iFileNumber));

            Assert.True(parser.MoveInputFilesToBackup());
            Assert.False(File.Exists(Path.Combine(dir, "input", "MADA_CLR_240131.TXT")));
            Assert.True(File.Exists(Path.Combine(dir, "backup", "MADA_CLR_240131.TXT")));
        }

        [Fact]
        public void Parser_GivesNullForAMissingFile()
        {
            CSGenericParser parser = Parser(ConfigCopy(), "240131");
            parser.InputFileName = "MISSING.TXT";

            // A missing input file gives null, not an empty array or an exception.
            Assert.Null(parser.prepareInsertStatements());
        }

        [Fact]
        public void Job_IsStartedSeenRunningAndEnded()
        {
            CSFileJobProcessor jobs = new CSFileJobProcessor(ConfigCopy(), ConnectionString, "JOBTEST");
            string job = jobs.GetJobName("JOBTEST");

            // Ending the job first closes any row a previous run left open, so the running check
            // below starts false.
            Assert.True(jobs.EndApplicationJob("reset", job));
            Assert.False(jobs.CheckIfJobRunning(job));
            Assert.True(jobs.StartApplicationJob("240131", "JOBTEST_240131.TXT", job));
            Assert.True(jobs.CheckIfJobRunning(job));
            Assert.True(jobs.EndApplicationJob("Successful", job));
            Assert.False(jobs.CheckIfJobRunning(job));
            Assert.Equal("Successful", TestDb.Scalar("SELECT end_msg FROM application_job WHERE job_name = @p0", job));
        }

        [Fact]
        public void ProcessLog_TellsInProcessProcessedAndThePreviousDay()
        {
            CSFileJobProcessor jobs = new CSFileJobProcessor(ConfigCopy(), ConnectionString, "MADA");
            // Channel 91 rows are removed so that file number 9101 can be inserted again and the
            // checks see only this row.
            TestDb.Exec("DELETE FROM channels_process_log WHERE channel = 91");
            // Status "001" counts as in process and not yet processed.
            Channels_Process_log log = new Channels_Process_log { FILE_NUMBER = 9101, CHANNEL = 91, FILE_DATE = "240131", FILE_ID = "LOG_240131.TXT", PROCESSING_STATUS = "001" };

            Assert.True(jobs.Insert_Channels_Process_Log(log));
            Assert.True(jobs.CheckFileInProcess("LOG_240131.TXT", "91"));
            Assert.False(jobs.CheckFileProcessed("LOG_240131.TXT", "91"));
            // For date 240201 the previous day is 240131, whose only row is still "001", so the
            // check is false.
            Assert.False(jobs.CheckPreviousDayFileProcessed("240201", "91"));

            // Once the row has status "002", 240131 counts as processed. The 240201 check turns
            // true, and the 240203 check stays false because no row for 240202 exists.
            log.PROCESSING_STATUS = "002";
            log.TOTAL_RECORDS = 3;
            log.RECORDS_LOADED = 2;
            log.RECORDS_REJECTED = 1;
            Assert.True(jobs.Upate_Channels_Process_Log(log));
            Assert.False(jobs.CheckFileInProcess("LOG_240131.TXT", "91"));
            Assert.True(jobs.CheckFileProcessed("LOG_240131.TXT", "91"));
            Assert.True(jobs.CheckPreviousDayFileProcessed("240201", "91"));
            Assert.False(jobs.CheckPreviousDayFileProcessed("240203", "91"));
            Assert.Equal(1m, TestDb.Scalar("SELECT records_rejected FROM channels_process_log WHERE file_number = 9101"));
        }
    }
}
