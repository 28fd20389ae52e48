/*
 * Keeps the loader's database bookkeeping: one job-control row per job name in APPLICATION_JOB,
 * file numbers drawn from an Oracle sequence, per-file status rows in CHANNELS_PROCESS_LOG, and
 * the copy of loaded rows from a temp table into a main table. Writes and the sequence read go
 * through the shared DBProcessor, while the COUNT checks open their own connection on the same
 * connection string. EndApplicationJob only updates the row that StartApplicationJob inserted, and
 * Upate_Channels_Process_Log only changes a row that Insert_Channels_Process_Log wrote with the
 * same FILE_NUMBER and FILE_ID, so each pair must be called in that order.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Globalization;
using SettlProcessor;

namespace EvlevexCSGenParser
{
    /// <summary>One row of CHANNELS_PROCESS_LOG: status 001 in process, 002 processed, 003 failed.</summary>
    public class Channels_Process_log
    {
        /// <summary>
        /// Together with FILE_ID, this is the key that Upate_Channels_Process_Log matches on.
        /// </summary>
        public long FILE_NUMBER;
        /// <summary>
        /// Written as text through ToString, while the status checks compare it with a channel
        /// string.
        /// </summary>
        public int CHANNEL;
        /// <summary>
        /// The previous-day check searches for yyMMdd text, so a row is only found if its date was
        /// stored in that form.
        /// </summary>
        public string FILE_DATE;
        public string FILE_ID;
        public string PROCESSING_STATUS;
        public int TOTAL_RECORDS;
        public int RECORDS_LOADED;
        public int RECORDS_REJECTED;
    }

    /// <summary>
    /// The loader's job control (APPLICATION_JOB), file numbers, the channels process log and the
    /// temp and main tables.
    /// </summary>
    public class CSFileJobProcessor
    {
        /// <summary>
        /// Shared by every write and by the sequence read; the COUNT queries bypass it.
        /// </summary>
        public DBProcessor localDB;
        private Logger objLogger;
        /// <summary>
        /// Kept so that Count can build its own OracleConnection.
        /// </summary>
        private string strConnectionString;

        public CSFileJobProcessor(string strLogLocationIN, string strConnString, string strCardScheme)
        {
            strConnectionString = strConnString;
            localDB = new DBProcessor(strLogLocationIN, strConnString, strCardScheme);
            objLogger = new Logger(strLogLocationIN, strCardScheme);
        }

        /// <summary>
        /// For example, "MADA" gives "MADA_CS_LOADER", which is the key of the scheme's
        /// APPLICATION_JOB row.
        /// </summary>
        public string GetJobName(string strCardScheme)
        {
            return strCardScheme + "_CS_LOADER";
        }

        /// <summary>
        /// Each parameter is a two-element array of name and value. The affected-row count is
        /// discarded, and only ExecuteNonQuery's bool is returned.
        /// </summary>
        private bool Execute(string sql, params string[][] parameters)
        {
            int n;
            return localDB.ExecuteNonQuery(sql, parameters, null, out n);
        }

        /// <summary>
        /// The data adapter opens the connection for the fill and closes it afterwards. The result
        /// is the first column of the first row, so the query must return a row, which COUNT(*)
        /// always does.
        /// </summary>
        private int Count(string sql, params string[][] parameters)
        {
            OracleConnection con = new OracleConnection(strConnectionString);
            OracleCommand command = new OracleCommand { Connection = con, CommandText = sql };
            foreach (string[] param in parameters)
                command.Parameters.Add(new OracleParameter(param[0], param[1]));
            DataTable result = new DataTable();
            new OracleDataAdapter(command).Fill(result);
            return Convert.ToInt32(result.Rows[0][0]);
        }

        /// <summary>
        /// Once EndApplicationJob sets the row to ENDED, this returns false again.
        /// </summary>
        public bool CheckIfJobRunning(string strJobName)
        {
            return Count("SELECT COUNT(*) FROM APPLICATION_JOB WHERE JOB_NAME = :p_job AND STATUS = 'RUNNING'", new[] { "p_job", strJobName }) > 0;
        }

        /// <summary>
        /// Deleting first leaves one row per job name, replacing an ENDED or stale RUNNING row.
        /// Because &amp;&amp; short-circuits, a failed delete skips the insert and returns false.
        /// </summary>
        public bool StartApplicationJob(string strProcDate, string strFileName, string strJobName)
        {
            return Execute("DELETE FROM APPLICATION_JOB WHERE JOB_NAME = :p_job", new[] { "p_job", strJobName })
                && Execute("INSERT INTO APPLICATION_JOB (JOB_NAME, STATUS, PROC_DATE, FILE_NAME, START_TIME) VALUES (:p_job, 'RUNNING', :p_date, :p_file, CURRENT_TIMESTAMP)",
                    new[] { "p_job", strJobName }, new[] { "p_date", strProcDate }, new[] { "p_file", strFileName });
        }

        /// <summary>
        /// Updates every row with this job name, and StartApplicationJob leaves only one.
        /// </summary>
        public bool EndApplicationJob(string strMsg, string strJobName)
        {
            return Execute("UPDATE APPLICATION_JOB SET STATUS = 'ENDED', END_MSG = :p_msg, END_TIME = CURRENT_TIMESTAMP WHERE JOB_NAME = :p_job",
                new[] { "p_msg", strMsg }, new[] { "p_job", strJobName });
        }

        /// <summary>
        /// The sequence name is pasted into the SQL, e.g. "FILE_SEQ" gives "SELECT FILE_SEQ.nextval
        /// FROM DUAL"; the single value is read as Int64.
        /// </summary>
        public long GetNextFileID(string strSeqName)
        {
            DataTable result = localDB.GetDataTableAgainstQuery("SELECT " + strSeqName + ".nextval FROM DUAL");
            return Convert.ToInt64(result.Rows[0][0]);
        }

        /// <summary>The channel's file of the day before strProcDate (yyMMdd) has status 002.</summary>
        public bool CheckPreviousDayFileProcessed(string strProcDate, string strChannel)
        {
            // Example: "240301" parses as 1 March 2024; one day earlier gives "240229". Input that
            // is not yyMMdd throws a FormatException.
            string strPrevDate = DateTime.ParseExact(strProcDate, "yyMMdd", CultureInfo.InvariantCulture).AddDays(-1).ToString("yyMMdd");
            return Count("SELECT COUNT(*) FROM CHANNELS_PROCESS_LOG WHERE FILE_DATE = :p_date AND CHANNEL = :p_channel AND PROCESSING_STATUS = '002'",
                new[] { "p_date", strPrevDate }, new[] { "p_channel", strChannel }) > 0;
        }

        /// <summary>
        /// Checks for status 002, the finished state.
        /// </summary>
        public bool CheckFileProcessed(string strFileId, string strChannel)
        {
            return Count("SELECT COUNT(*) FROM CHANNELS_PROCESS_LOG WHERE FILE_ID = :p_file AND CHANNEL = :p_channel AND PROCESSING_STATUS = '002'",
                new[] { "p_file", strFileId }, new[] { "p_channel", strChannel }) > 0;
        }

        /// <summary>
        /// Checks for status 001, a file still marked in process.
        /// </summary>
        public bool CheckFileInProcess(string strFileId, string strChannel)
        {
            return Count("SELECT COUNT(*) FROM CHANNELS_PROCESS_LOG WHERE FILE_ID = :p_file AND CHANNEL = :p_channel AND PROCESSING_STATUS = '001'",
                new[] { "p_file", strFileId }, new[] { "p_channel", strChannel }) > 0;
        }

        /// <summary>
        /// The table name is concatenated into the SQL because a bind variable can't stand for a
        /// table name.
        /// </summary>
        public bool TruncateAnyTable(string strTableName)
        {
            return Execute("TRUNCATE TABLE " + strTableName);
        }

        /// <summary>
        /// Numbers are sent as strings. START_TIME is taken from the database clock.
        /// </summary>
        public bool Insert_Channels_Process_Log(Channels_Process_log objLog)
        {
            return Execute("INSERT INTO CHANNELS_PROCESS_LOG (FILE_NUMBER, CHANNEL, FILE_DATE, FILE_ID, PROCESSING_STATUS, TOTAL_RECORDS, RECORDS_LOADED, RECORDS_REJECTED, START_TIME) " +
                "VALUES (:p_number, :p_channel, :p_date, :p_file, :p_status, :p_total, :p_loaded, :p_rejected, CURRENT_TIMESTAMP)",
                new[] { "p_number", objLog.FILE_NUMBER.ToString() }, new[] { "p_channel", objLog.CHANNEL.ToString() }, new[] { "p_date", objLog.FILE_DATE },
                new[] { "p_file", objLog.FILE_ID }, new[] { "p_status", objLog.PROCESSING_STATUS }, new[] { "p_total", objLog.TOTAL_RECORDS.ToString() },
                new[] { "p_loaded", objLog.RECORDS_LOADED.ToString() }, new[] { "p_rejected", objLog.RECORDS_REJECTED.ToString() });
        }

        /// <summary>
        /// Matches on both FILE_NUMBER and FILE_ID and sets END_TIME from the database clock.
        /// </summary>
        public bool Upate_Channels_Process_Log(Channels_Process_log objLog)
        {
            return Execute("UPDATE CHANNELS_PROCESS_LOG SET PROCESSING_STATUS = :p_status, TOTAL_RECORDS = :p_total, RECORDS_LOADED = :p_loaded, RECORDS_REJECTED = :p_rejected, END_TIME = CURRENT_TIMESTAMP " +
                "WHERE FILE_NUMBER = :p_number AND FILE_ID = :p_file",
                new[] { "p_status", objLog.PROCESSING_STATUS }, new[] { "p_total", objLog.TOTAL_RECORDS.ToString() }, new[] { "p_loaded", objLog.RECORDS_LOADED.ToString() },
                new[] { "p_rejected", objLog.RECORDS_REJECTED.ToString() }, new[] { "p_number", objLog.FILE_NUMBER.ToString() }, new[] { "p_file", objLog.FILE_ID });
        }

        /// <summary>
        /// SELECT * depends on the temp table having the main table's columns in the same order.
        /// </summary>
        public bool PopulateTableFromTemp(string strTempTable, string strMainTable)
        {
            return Execute("INSERT INTO " + strMainTable + " SELECT * FROM " + strTempTable);
        }
    }
}
