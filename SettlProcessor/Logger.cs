/*
 * Appends timestamped lines to a per-day, per-name text log, with writes from every Logger
 * instance serialised through one static lock.
 */
using System;
using System.IO;

namespace SettlProcessor
{
    public class Logger
    {
        public string strCSName;

        public string strLogLocation;

        private static readonly object logLock = new object();

        public Logger(string strLogLocationIN, string settl_type)
        {
            strCSName = settl_type;

            strLogLocation = strLogLocationIN;
        }
        public void LogMsg(string _debugMsg)
        {
            string strYearMonthDay = DateTime.Now.Year + DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0');
            lock (logLock)
            {
                // The name ends in year plus two-digit month and day; ERROR_LOG must already
                // exist, as AppendAllText creates no directories.
                string strFileFullPath = strLogLocation + @"\ERROR_LOG\EVLEVEX_SETTLEMENTPROCESSOR_" + strCSName + "_" + strYearMonthDay + ".log";

                File.AppendAllText(strFileFullPath, DateTime.Now.Date.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " :::: " + _debugMsg + Environment.NewLine);
            }
        }
    }
}
