/*
 * Appends one timestamped line per call to a daily file in the site's App_Data folder; both public
 * methods write through Append.
 */
using System;
using System.IO;
using System.Web;

/// <summary>Appends the page's events and errors to App_Data/MonthlySettlement_yyyyMMdd.log.</summary>
public class ExceptionUtility
{
    private static readonly object logLock = new object();

    private static void Append(string strText)
    {
        string strFolder = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
        // Serializes appends from concurrent requests in this process, so lines are not
        // interleaved.
        lock (logLock)
        {
            Directory.CreateDirectory(strFolder);
            File.AppendAllText(Path.Combine(strFolder, "MonthlySettlement_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " :::: " + strText + Environment.NewLine);
        }
    }

    public static void LogEvent_Errors(int iErrorCode, string strErrorMsg, string strSource, string strEvent)
    {
        // Code 0 with message "" gives "src : evt"; any other code or message adds " : code msg".
        Append(strSource + " : " + strEvent + (iErrorCode != 0 || strErrorMsg != "" ? " : " + iErrorCode + " " + strErrorMsg : ""));
    }

    public static void LogException(Exception ex)
    {
        Append("Exception: " + ex);
    }
}
