/*
 * Produces one settlement file for a given date. Gen_Settl loads the general configuration,
 * decrypts the database user and password, and derives the output file name from the date. It then
 * runs the configured fetch procedure and writes its rows as delimited lines, optionally framed by
 * a header and a trailer. Finally it runs the update procedure with the file name to record it,
 * returning 0 only when that procedure reports success and otherwise -2 with a message in respMsg.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Runtime.InteropServices;
using DecryptLibrary;

namespace SettlProcessor
{
    public class SettlFileGenerator
    {

        OracleConnection oraCon = new OracleConnection();
        OracleCommand oraCom = new OracleCommand();

        public Logger objLogger;

        public DBProcessor localDB;
        public ConfigReader cfgReader;

        /// <summary>
        /// Native routine that writes its result into the supplied StringBuilder.
        /// </summary>
        [DllImport("EncDecDLL.dll", EntryPoint = "rijndael_decrypt")]
        static extern void rijndael_decrypt(string src, StringBuilder string_filled_in_dll);

        /// <summary>
        /// Decryption runs in two stages: the managed library first, then the native routine. The
        /// native call writes into a StringBuilder as large as its input, which the decrypted text
        /// does not outgrow.
        /// </summary>
        private static string decryptConnectionString(string strEncryptedString)
        {
            string strDecryptedString = DecryptLibrary.DecryptLibrary.DecryptData(strEncryptedString);
            StringBuilder outputString_buffer = new StringBuilder(strDecryptedString.Length);
            rijndael_decrypt(strDecryptedString, outputString_buffer);
            strDecryptedString = outputString_buffer.ToString();
            return strDecryptedString;
        }

        /// <summary>
        /// settl_date must be six digits in yyMMdd form; logpath is the folder holding the
        /// configuration files and the ERROR_LOG folder.
        /// </summary>
        public int Gen_Settl(string logpath,string settl_type, string settl_date, out string respMsg)
        {
            
            string logpath1;
            // An empty path falls back to the application's base directory, so configuration and
            // logs are then looked up there.
            if (logpath == "")
                logpath1 = AppDomain.CurrentDomain.BaseDirectory;
            else
                logpath1 = logpath;


            cfgReader = new ConfigReader(logpath1, settl_type);

            string procName;
            string[,] inParams, outParams;

            string respCode;
            string strDBConString;
            string file_name = "";

            objLogger = new Logger(logpath1, settl_type);

            cfgReader.Load(logpath1 + @"\SettlProcessor_Config.xml");




            // Built outside the try block, so an exception from decryption propagates to the
            // caller instead of becoming -2.
            strDBConString = "Data Source =" + cfgReader.DBName + "; User Id = " + decryptConnectionString(cfgReader.DBUser) + " ; Password =" + decryptConnectionString(cfgReader.DBPass) + ";";
            try
            {
                localDB = new DBProcessor(logpath1, strDBConString, cfgReader.SettleType);

                // Turns the config's date pattern into a .NET format: Y and D become lower case
                // and lower-case m becomes M, so YYYYMMDD becomes yyyyMMdd and YYMMDD becomes
                // yyMMdd.
                string dt_frmt = cfgReader.FileNameDtFmt.Replace("Y", "y").Replace("D", "d").Replace("m", "M");

                // ParseExact throws on a date not in yyMMdd form, which the outer catch turns into
                // -2.
                string settl_dt_frmt = DateTime.ParseExact(settl_date, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString(dt_frmt);

                // The name is upper-cased before the raw pattern is replaced, so the pattern
                // matches only when FileNameDtFmt is written in upper case; for example,
                // SETTL_YYYYMMDD.TXT with pattern YYYYMMDD gets the eight formatted date digits in
                // place of the pattern.
                file_name = cfgReader.OutputFileName.ToUpper().Replace(cfgReader.FileNameDtFmt, settl_dt_frmt);

                oraCon.ConnectionString = strDBConString;

                JObject content = new JObject();
                // The key must equal an InParameterValues entry in the fetch procedure's config
                // for the date to be passed; otherwise that parameter takes its default.
                content.Add("P_Settl_Date", settl_date);

                // The file is created or truncated before the fetch runs, so a failed fetch still
                // leaves a file, possibly empty or partial.
                StreamWriter output = new StreamWriter(cfgReader.ProcessedFileLocation + @"\" + file_name, false);

                objLogger.LogMsg("Before Executing Procedure for Fetching Transactions");
                if (cfgReader.LoadSPConfiguration(logpath1,cfgReader.SettleType, content, cfgReader.FetchSPName, out procName, out inParams, out outParams))
                {
                    try
                    {
                        DataTable result;
                        result = localDB.GetDataTableFromSP(procName, inParams, outParams, out respCode);

                        // Header and trailer are written only for the exact, case-sensitive mode
                        // VELDELOR_STD; the header is STLH, then the bank code, then the date as
                        // yyyyMMdd.
                        if (cfgReader.GenHeaderFooter == "VELDELOR_STD")
                        {
                            settl_dt_frmt = DateTime.ParseExact(settl_date, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyyMMdd");
                            String Header = "STLH" + cfgReader.BankBinCode + settl_dt_frmt;
                            output.WriteLine(Header);
                        }


                        // When the fetch failed, result is null and reading Rows throws, which the
                        // catch below reports as -2.
                        foreach (DataRow dr in result.Rows)
                        {
                            Object[] cols = dr.ItemArray;
                            // Each column except the last is followed by the delimiter, and the
                            // last ends the line, so three columns with delimiter ; give a;b;c.
                            for (int i = 0; i < cols.Length - 1; i++)
                            {
                                output.Write(cols[i].ToString() + cfgReader.Delimiter);
                            }
                            output.WriteLine(cols[cols.Length - 1].ToString());
                        }


                        if (cfgReader.GenHeaderFooter == "VELDELOR_STD")
                        {
                            settl_dt_frmt = DateTime.ParseExact(settl_date, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyyMMdd");

                            var TotalRecords = result.Rows.Count;
                            // Row count padded to eight digits, so 125 rows give 00000125.
                            var TotalRec_frmt = TotalRecords.ToString().PadLeft(8, '0');

                            String Trailer = "STLT" + cfgReader.BankBinCode + settl_dt_frmt+ TotalRec_frmt;
                            output.WriteLine(Trailer);
                        }



                        output.Close();

                        // The fetch procedure's fourth output parameter carries its status,
                        // compared with SUCCESSFUL ignoring case. This needs at least four output
                        // parameters in the fetch config; otherwise the access throws and the
                        // catch below returns -2.
                        if (outParams[3, 2].ToUpper().Equals("SUCCESSFUL"))
                        {
                            JObject content_update = new JObject();
                            content_update.Add("P_Settl_Date", settl_date);
                            // The update procedure receives the same date plus the generated file
                            // name through these keys.
                            content_update.Add("v_file_name", file_name);

                            if (cfgReader.LoadSPConfiguration(logpath1, cfgReader.SettleType, content_update, cfgReader.FetchSPUpdateName, out procName, out inParams, out outParams))
                            {
                                try
                                {
                                    result = localDB.GetDataTableFromSP(procName, inParams, outParams, out respCode);
                                    // Here the status is the update procedure's first output; any
                                    // other value falls through to the generic -2 below.
                                    if (outParams[0, 2].ToUpper().Equals("SUCCESSFUL"))
                                    {
                                        respMsg = "Process Completed Successfully!!";
                                        return 0;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    objLogger.LogMsg("Error in Stored Procedure Configuration Processing with DB Exception< " + cfgReader.FetchSPName + ">  exeption is " + ex.Message);
                                    respMsg = "There is error in fetching the settlement entries, please refer to database logs";
                                    return -2;
                                }

                            }
                        }
                        else
                        {
                            respMsg = "There is error in fetching the settlement entries, please refer to database logs";
                            return -2;
                        }

                    }
                    catch (Exception ex)
                    {
                        output.Close();
                        respMsg = "Error in Stored Procedure Configuration Processing with DB Exception< " + cfgReader.FetchSPName + ">  exeption is " + ex.Message;
                        objLogger.LogMsg("Error in Stored Procedure Configuration Processing with DB Exception< " + cfgReader.FetchSPName + ">  exeption is " + ex.Message);
                        return -2;
                    }
                }




                // Reached only when the fetch config fails to load, or when the update is not
                // confirmed: the file was not recorded.
                output.Close();
                respMsg = "There is error in recording the settlement file, please refer to the logs";
                return -2;
            }
            catch (Exception ex)
            {
                // Catches configuration, date-format and file-creation errors raised before the
                // fetch starts, all reported as -2.
                respMsg = "Error in Loading Stored Procedure Configuration or Initializing Database connection"+ex.Message;
                objLogger.LogMsg("Error in Loading Stored Procedure Configuration or Initializing Database connection" + ex.Message);
                return -2;
            }
        }
    }
}
