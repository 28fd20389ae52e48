/*
 * Loads a card-scheme input file set into the database and records the run in a job table and a
 * channel process log. Load_CS drives the run: it reads the scheme's XML configuration, decrypts
 * the database credentials, starts an application job, checks the input files and then, for each
 * file, runs duplicate checks, truncates temporary tables, executes batched insert blocks, copies
 * rows to the main table and may call a configured stored procedure. LoadSPConfiguration supplies
 * that procedure's name and parameter arrays from a second XML file. Every failure after the job
 * has started ends the job before returning a negative code.
 */
using System;
using System.Linq;
using System.Text;
using EvlevexCSGenParser;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using DecryptLibrary;
using SettlProcessor;

namespace BelvoNia
{
    public class EJCSLoader
    {
        /// <summary>
        /// Element names looked up inside the function section of the database configuration XML;
        /// matching against them is case-sensitive, unlike the section name.
        /// </summary>
        private const String XML_DB_ROOT_NODE ="EvlevexDBCfg";
        private const String XML_OBJ_NAME ="ObjectName";
        private const String XML_IN_PARAM_NAMES= "InParameterNames";
        private const String XML_IN_PARAM_TYPES ="InParameterTypes";
        private const String XML_IN_PARAM_VALUES="InParameterValues";
        private const String XML_IN_PARAM_DEF_VALUES="InParameterDefValues";
        private const String XML_OUT_PARAM_NAMES="OutParameterNames";
        private const String XML_OUT_PARAM_TYPES="OutParameterTypes";


        /// <summary>
        /// Comma-split lists filled by LoadSPConfiguration; they are instance fields, so they
        /// persist between calls on the same object, and an element a section omits keeps whatever
        /// an earlier call stored.
        /// </summary>
        private String[] inParamNames = null;
        private String[] inParamTypes = null;
        private String[] inParamValues = null;
        private String[] inParamDefValues = null;
        private String[] outParamNames = null;
        private String[] outParamTypes = null;

        /// <summary>
        /// Native entry point used as the second decryption stage; the caller passes a
        /// StringBuilder for the DLL to write its output into.
        /// </summary>
        [DllImport("EncDecDLL.dll", EntryPoint = "rijndael_decrypt")]
        private static extern void rijndael_decrypt(string src, StringBuilder string_filled_in_dll);

        /// <summary>
        /// Decrypts a configured credential in two stages, first through DecryptLibrary.DecryptData
        /// and then through the native routine. The builder passed to the DLL has a capacity equal
        /// to the length of the first-stage result, and its contents after the call become the
        /// return value.
        /// </summary>
        private static string decryptConnectionString(string strEncryptedString)
        {
            string decRSAString = DecryptLibrary.DecryptLibrary.DecryptData(strEncryptedString);

            StringBuilder tempString = new StringBuilder(decRSAString.Length);
            //call dll decrypt
            rijndael_decrypt(decRSAString, tempString);
            decRSAString = tempString.ToString();

            return decRSAString;
        }

        /// <summary>
        /// Reads &lt;strCardScheme&gt;_DB_Config.xml from the log folder, finds the root child
        /// whose name matches strFuncName ignoring case, and turns its comma lists into two arrays
        /// of [count, 3]: name, type and value. Input values come from content when it has a key
        /// named in InParameterValues, otherwise from InParameterDefValues. Returns false if the
        /// file cannot be read, a list is missing, or the list lengths disagree; the out arguments
        /// then stay empty or null.
        /// </summary>
        public virtual Boolean LoadSPConfiguration(String strLogLocation, String strCardScheme, JObject content, String strFuncName,
            out String strProcName,out String[,] strInParameters,out String[,] stroutParameters)
        {

            // Backslash joins the folder and file name, so the path is built for Windows-style
            // folders.
            String xmlFileName = strLogLocation + "\\" + strCardScheme + "_DB_Config.xml";
            Logger objLogger = new Logger(strLogLocation, strCardScheme);
            
            // The out values are set first so that every early return, including the catch, leaves
            // them defined.
            strProcName = "";
            strInParameters = null;
            stroutParameters = null;
            
            try
            {
                if (content != null)
                {
                    objLogger.LogMsg("content are read as :" + content.ToString());
                }
                XmlElement aRoot;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFileName);
                aRoot = xmlDoc.DocumentElement;

                if ((aRoot != null) && (aRoot.ChildNodes.Count > 0))
                {
                    foreach (XmlNode rootChildNode in aRoot.ChildNodes)
                    {
                        // Section names compare upper-cased, so "fetchproc" matches <FETCHPROC>;
                        // if several sections match, values from the later one overwrite the
                        // earlier ones.
                        if (rootChildNode.Name.ToUpper() != strFuncName.ToUpper())
                        {
                            continue;
                        }

                        foreach (XmlNode aConfigrdEntries in rootChildNode.ChildNodes)
                        {


                            // XML comments inside the section are skipped; other unknown elements
                            // fall through every branch and are ignored.
                            if (aConfigrdEntries.NodeType == XmlNodeType.Comment)
                            {
                                continue;
                            }
                            else if (aConfigrdEntries.Name == XML_OBJ_NAME)
                                strProcName = aConfigrdEntries.InnerText;
                            else if (aConfigrdEntries.Name == XML_IN_PARAM_NAMES)
                                inParamNames = aConfigrdEntries.InnerText.Split(',');
                            else if (aConfigrdEntries.Name == XML_IN_PARAM_TYPES)
                                inParamTypes = aConfigrdEntries.InnerText.Split(',');
                            else if (aConfigrdEntries.Name == XML_IN_PARAM_VALUES)
                                inParamValues = aConfigrdEntries.InnerText.Split(',');
                            else if (aConfigrdEntries.Name == XML_IN_PARAM_DEF_VALUES)
                                inParamDefValues = aConfigrdEntries.InnerText.Split(',');
                            else if (aConfigrdEntries.Name == XML_OUT_PARAM_NAMES)
                                outParamNames = aConfigrdEntries.InnerText.Split(',');
                            else if (aConfigrdEntries.Name == XML_OUT_PARAM_TYPES)
                                outParamTypes = aConfigrdEntries.InnerText.Split(',');
                        }
                    }
                }

                // A section holding only ObjectName counts as a procedure without parameters: the
                // method returns true and both parameter arrays stay null.
                if ((inParamNames == null) && (outParamNames == null))
                {
                    if (!String.IsNullOrWhiteSpace(strProcName))
                    {
                        return true;
                    }
                }

              
                // From here all six lists must be present, because the log line reads each Length;
                // if one was never set, the exception is caught below and the method returns
                // false.
                objLogger.LogMsg("Procedure Name Read as:" + strProcName);
                objLogger.LogMsg(" Parameters Length Read as : inParamNames.Length" + (inParamNames.Length)
                     + " inParamTypes.Length-" + (inParamTypes.Length)
                     + " inParamDefValues.Length-" + (inParamDefValues.Length)
                     + " outParamNames.Length-" + (outParamNames.Length)
                     + " outParamTypes.Length-" + (outParamTypes.Length));

                // The four input lists must have equal lengths, and the two output lists must
                // match each other; otherwise the method falls out to return false.
                if ((inParamNames.Length == inParamTypes.Length) && (inParamTypes.Length == inParamValues.Length) &&
                    (inParamTypes.Length == inParamDefValues.Length) && (outParamNames.Length == outParamTypes.Length))
                {
                    strInParameters = new String[inParamNames.Length, 3];
                    for (int i = 0; i < inParamNames.Length; i++)
                    {
                        strInParameters[i, 0] = inParamNames[i].Trim();
                        strInParameters[i, 1] = inParamTypes[i].Trim();



                        // The trimmed value entry is written back into the field so the JSON
                        // lookup below uses the name without padding spaces.
                        inParamValues[i] = inParamValues[i].Trim();
                        // Example: content {"P_FILE_NUMBER": 42} with value entry "P_FILE_NUMBER"
                        // and default "0" yields "42"; a key absent from content, or a null
                        // content, yields the trimmed default "0".
                        strInParameters[i, 2] = ((content != null) && (content[inParamValues[i]] != null)) ?
                                                           content[inParamValues[i]].ToString() : inParamDefValues[i].Trim();

                        objLogger.LogMsg(" Input Parameters Values are Read as : strInParameters[" + i + ", 0] -" + strInParameters[i, 0]);
                        objLogger.LogMsg(" Input Parameters Values are Read as : strInParameters[" + i + ", 1] -" + strInParameters[i, 1]);
                        objLogger.LogMsg(" Input Parameters Values are Read as : strInParameters[" + i + ", 2] -" + strInParameters[i, 2]);



                    }
                    // Output rows keep a third column that stays null here; only the name and type
                    // are filled.
                    stroutParameters = new String[outParamTypes.Length, 3];
                    for (int i = 0; i < outParamNames.Length; i++)
                    {
                        stroutParameters[i, 0] = outParamNames[i].Trim();
                        stroutParameters[i, 1] = outParamTypes[i].Trim();
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                objLogger.LogMsg("Exception inside LoadSPConfiguration : " + e.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Runs one load for scheme strCSName on date strProcDate and returns 0 on success or a
        /// negative code naming the step that failed, with strResMsg describing it. When ending the
        /// job also fails, a different code is returned, for example -6 rather than -3, and the
        /// message becomes "Unable to End Application Job!". Code -11 is used both for a failed
        /// health check and for a failed job end after a process-log insert failure.
        /// </summary>
        public int Load_CS(string strLogLocationIN, string strProcDate, string strCSName,out string strResMsg)
        {
            // Passed to EndApplicationJob at the end; it becomes an "Exception:" text when a
            // stored procedure fails and is never reset for later files in the same run.
            string strProcessingStatus = "Successful";
            string[] insertStrings;
            string strInstID="";
            CSGenericParser objCCGenParser = new CSGenericParser(strLogLocationIN, strProcDate);

            CSFileJobProcessor objCCFileJobProcessor;
            Channels_Process_log objChannelsPLog;
            // The parser reads <strCSName>_Config.xml from the log folder and reports a license
            // result through strInstID, which is checked only after the load itself succeeds.
            bool boolXMLLoad = objCCGenParser.Load(strLogLocationIN + "\\" + strCSName + "_Config.xml",out strInstID);
            if (!(boolXMLLoad))
            {
                strResMsg = "The XML Configuration was not loadded!";
                return -1;
            }
            else if (strInstID.Equals("Invalid License"))
            {
                strResMsg = "The Product License is tempered or is not valid for this CardScheme!";
                return -2;
            }

            // User and password are stored encrypted in the configuration and pass through both
            // decryption stages before being concatenated into the connection string.
            string decryptUserID = decryptConnectionString(objCCGenParser.DBUser);

            string decryptPassWord = decryptConnectionString(objCCGenParser.DBPass);

            string dbConnectionString = @"Data Source =" + objCCGenParser.DBName + "; User Id = " + decryptUserID + " ; Password =" + decryptPassWord + ";";

            String[] strInputFileNames;
            int iNoOfInputFiles = 0;

            // The job name is always derived from the parser's CardScheme, so every GetJobName
            // call in this method must resolve to the same job for start and end to pair up.
            objCCFileJobProcessor = new CSFileJobProcessor(strLogLocationIN, dbConnectionString, objCCGenParser.CardScheme);
            if (objCCFileJobProcessor.CheckIfJobRunning(objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
            {
                strResMsg = "Job is Already Running!";
                return -4;
            }

            /*Replace File Date Format to Process Date*/
            string strFileFormat = objCCGenParser.FileNameDtFmt.Replace("Y", "y").Replace("D", "d").Replace("m", "M");
            // sProcessingDate must be in yyMMdd form; ParseExact throws otherwise, and nothing in
            // this method catches that exception.
            string strProcDtForFile = DateTime.ParseExact(objCCGenParser.sProcessingDate, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString(strFileFormat);
            // The file name is upper-cased before the replace, so the date token is found only
            // when FileNameDtFmt is itself written in upper case.
            string strTargetFileName = objCCGenParser.InputFileName.ToUpper().Replace(objCCGenParser.FileNameDtFmt, strProcDtForFile);
            if (!objCCFileJobProcessor.StartApplicationJob(strProcDate, strTargetFileName, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
            {
                strResMsg = "Unable to Start Application Job!";
                return -5;
            }
            // A file-count mismatch happens after the job has started, so the job is ended before
            // -3 is returned.
            if (!objCCGenParser.checkInputFileExists(out iNoOfInputFiles, out strInputFileNames))
            {
                strResMsg = "The Input file(s) not found in required numbers!";
                if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                {
                    strResMsg = "Unable to End Application Job!";
                    return -6;
                }

                return -3;
            }
            if (!String.IsNullOrWhiteSpace(objCCGenParser.VerifyHealth))
            {
                // VerifyHealth holds one or several comma-separated entries; each is trimmed and
                // checked, and the first failure ends the job and stops the run. A single entry is
                // passed untrimmed.
                if (objCCGenParser.VerifyHealth.Contains(","))
                {
                    string[] lstFileNames;
                    string[] stringSeparators = new string[] { "," };

                    lstFileNames = objCCGenParser.VerifyHealth.Split(stringSeparators, StringSplitOptions.None);

                    foreach (string item in lstFileNames)
                    {
                        if (!objCCGenParser.CheckFileHealth(item.Trim(), out strResMsg))
                        {
                            strResMsg = "The file(s) are not valid! < " + strResMsg + ">";
                            if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                            {
                                strResMsg = "Unable to End Application Job!";
                                return -6;
                            }

                            return -11;
                        }
                    }
                }
                else
                {

                    if (!objCCGenParser.CheckFileHealth(objCCGenParser.VerifyHealth, out strResMsg))
                    {
                        strResMsg = "The file(s) are not valid! < " + strResMsg + ">";
                        if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                        {
                            strResMsg = "Unable to End Application Job!";
                            return -6;
                        }

                        return -11;
                    }
                }
            }

            // One process-log object is reused for every file; its counters are reset at the top
            // of each iteration.
            objChannelsPLog = new Channels_Process_log();
            objChannelsPLog.PROCESSING_STATUS = "001";
            objChannelsPLog.RECORDS_LOADED = 0;
            objChannelsPLog.RECORDS_REJECTED = 0;
            objChannelsPLog.CHANNEL = objCCGenParser.ChannelNo;
            objChannelsPLog.FILE_DATE = strProcDate;
            objChannelsPLog.FILE_ID = objCCGenParser.InputFileName;
            // The file number is fetched from the sequence once, so every file in this run is
            // logged under the same FILE_NUMBER.
            objChannelsPLog.FILE_NUMBER = objCCFileJobProcessor.GetNextFileID(objCCGenParser.FileNumberSeqName);
            // From here on the parser's CardScheme is the caller's scheme name, which later
            // GetJobName calls and LoadSPConfiguration use.
            objCCGenParser.CardScheme = strCSName;

            for (int iFileCount = 0; iFileCount < iNoOfInputFiles; iFileCount++)
            {
                objChannelsPLog.RECORDS_LOADED = 0;
                objChannelsPLog.RECORDS_REJECTED = 0;

                // Keeps only the text after the last backslash; with no backslash LastIndexOf
                // gives -1, so the whole string is kept.
                objCCGenParser.InputFileName = strInputFileNames[iFileCount].Substring(strInputFileNames[iFileCount].LastIndexOf("\\") + 1);

                // When enabled, the previous day's file for this channel must already be processed
                // before this date can load.
                if (objCCGenParser.CheckProcessLog)
                {
                    if (!objCCFileJobProcessor.CheckPreviousDayFileProcessed(strProcDate, objCCGenParser.ChannelNo.ToString().Trim()))
                    {
                        strResMsg = "While Running for Date <" + strProcDate + ">, previous day file is not Processed!";
                        if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                        {
                            strResMsg = "Unable to End Application Job!";
                            return -6;
                        }
                        return -7;
                    }
                }

                // Files already processed or still in process for this channel stop the whole run
                // with -7 rather than just skipping the file.
                if (objCCFileJobProcessor.CheckFileProcessed(objCCGenParser.InputFileName, objCCGenParser.ChannelNo.ToString().Trim()))
                {
                    strResMsg = "File is Already Processed!";
                    if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                    {
                        strResMsg = "Unable to End Application Job!";
                        return -6;
                    }
                    return -7;
                }

                if (objCCFileJobProcessor.CheckFileInProcess(objCCGenParser.InputFileName, objCCGenParser.ChannelNo.ToString().Trim()))
                {
                    strResMsg = "File is In Process!";
                    if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                    {
                        strResMsg = "Unable to End Application Job!";
                        return -6;
                    }
                    return -7;
                }

                if (objCCGenParser.TruncateTempTable)
                {
                    // A temporary table named IGNORE, in any case, is not truncated; the &&
                    // short-circuit keeps TruncateAnyTable from being called for it.
                    if (!objCCGenParser.TempTableName.ToUpper().Equals("IGNORE") && !objCCFileJobProcessor.TruncateAnyTable(objCCGenParser.TempTableName))
                    {
                        strResMsg = "Unable to Truncate Data from <" + objCCGenParser.TempTableName + "> !";
                        if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                        {
                            strResMsg = "Unable to End Application Job!";
                            return -9;
                        }
                        return -8;
                    }
                }

                int iCount;
                int iInsertCount;
                int iLocalCountCounter;

                if (objCCGenParser.TruncateTempTable)
                {
                    // Per-record-type temporary tables are truncated too; entries with a null
                    // table name are skipped.
                    for (int iTableCount = 0; iTableCount < objCCGenParser.lstTrnRcs.Count(); iTableCount++)
                    {
                        if (objCCGenParser.lstTrnRcs[iTableCount].strTempTable != null)
                        {
                            if (!objCCFileJobProcessor.TruncateAnyTable(objCCGenParser.lstTrnRcs[iTableCount].strTempTable))
                            {
                                strResMsg = "Unable to Truncate Data from <" + objCCGenParser.lstTrnRcs[iTableCount].strTempTable + "> !";
                                if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                                {
                                    strResMsg = "Unable to End Application Job!";
                                    return -9;
                                }
                                return -8;
                            }
                        }
                    }
                }

                objChannelsPLog.FILE_ID = objCCGenParser.InputFileName;
                // The parser gets the file number before building the statements and before the
                // stored procedure uses it as P_FILE_NUMBER.
                objCCGenParser.iFileNumber = objChannelsPLog.FILE_NUMBER;
                if (!objCCFileJobProcessor.Insert_Channels_Process_Log(objChannelsPLog))
                {
                    strResMsg = "Unable to add Process Log!";
                    if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                    {
                        strResMsg = "Unable to End Application Job!";
                        return -11;
                    }
                    return -10;
                }

                objCCGenParser.objLogger.LogMsg("Before Prepare Statements ");
                // A null result means the parser failed; the rejected count it reports is taken
                // before that check.
                insertStrings = objCCGenParser.prepareInsertStatements();
                objCCGenParser.objLogger.LogMsg("After Prepare Statements ");

                objChannelsPLog.RECORDS_REJECTED = objCCGenParser.iNoOfRejectedRecords;
                if (insertStrings == null)
                {
                    strResMsg = "Exception in Loading Data, Abnormal Exit!";
                    if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                    {
                        strResMsg = "Unable to End Application Job!";
                        return -13;
                    }
                    return -12;
                }

                // NoOfBulkInserts sets how many blocks the statements are split into, not the
                // block size: 0 becomes 1, and a negative value or one above the statement count
                // becomes the count.
                iInsertCount = objCCGenParser.NoOfBulkInserts == 0 ? 1 : objCCGenParser.NoOfBulkInserts;
                if ((iInsertCount > insertStrings.Count()) || (iInsertCount < 0))
                    iInsertCount = insertStrings.Count();


                // Starts as statements plus parser rejects; each null statement met below lowers
                // the total by one.
                objChannelsPLog.TOTAL_RECORDS = insertStrings.Count() + objCCGenParser.iNoOfRejectedRecords;
                objChannelsPLog.RECORDS_LOADED = 0;

                objCCGenParser.objLogger.LogMsg("Start Preparing Batch Statements ");
                iLocalCountCounter = 0;
                // The loop counter runs from 1 but is decremented at once and used as a zero-based
                // index, and the inner loop advances it past each consumed statement. Example: 10
                // statements with NoOfBulkInserts 3 give blocks of 10/3 = 3 statements, executed
                // as 3, 3, 3 and 1.
                for (iCount = 1; iCount <= insertStrings.Count(); iCount++)
                {
                    iCount--;
                    if (insertStrings[iCount] == null)
                    {
                        objChannelsPLog.TOTAL_RECORDS--;
                        iCount++;
                        continue;
                    }

                    // The capacity argument only sets the initial buffer; the builder grows to
                    // hold the whole block.
                    StringBuilder sb = new StringBuilder(iInsertCount);

                    sb.Append("begin ");

                    int cntLocalrecords = 0;
                    // A null entry still uses up one of the block's slots, since continue advances
                    // the inner counter without adding a statement.
                    for (iLocalCountCounter = 0; iLocalCountCounter < insertStrings.Count() / iInsertCount; iLocalCountCounter++)
                    {
                        if (insertStrings[iCount] == null)
                        {
                            objChannelsPLog.TOTAL_RECORDS--;
                            iCount++;
                            if (iCount >= insertStrings.Count())
                                break;
                            continue;
                        }

                        sb.Append(insertStrings[iCount] + ";\n");
                        // A commit follows the first statement of each block and then every 1000th
                        // statement within it, counted by the slot counter.
                        if ((iLocalCountCounter % 1000) == 0)
                        {
                            sb.Append("commit;\n");
                        }
                        iCount++;
                        cntLocalrecords++;
                        // Stops when the array is exhausted so the last, shorter block does not
                        // index past the end.
                        if (iCount >= insertStrings.Count())
                            break;




                    }
                    sb.Append(" end;");
                    bool bolStatus = false;
                    {

                        int recordsAffected;
                        // The whole begin…end block runs as one command, so its statements are
                        // counted together below as loaded or rejected.
                        bolStatus = objCCFileJobProcessor.localDB.ExecuteNonQuery(sb.ToString(), null, null, out recordsAffected);



                        if (bolStatus)
                        {
                            // cntLocalrecords counts only the non-null statements appended to this
                            // block.
                            objChannelsPLog.RECORDS_LOADED += cntLocalrecords;
                            if (objCCGenParser.Debug)
                            {
                                objCCGenParser.objLogger.LogMsg("INSERT STATEMENT: " + sb.ToString());
                                objCCGenParser.objLogger.LogMsg("Successfully Inserted Record[" + iCount + "]  of[" + insertStrings.Count() + "]");
                            }

                        }
                        else
                        {
                            objChannelsPLog.RECORDS_REJECTED += cntLocalrecords;
                            if (objCCGenParser.Debug)
                            {
                                objCCGenParser.objLogger.LogMsg("INSERT STATEMENT: " + sb.ToString());
                                objCCGenParser.objLogger.LogMsg("Failed to Insert Record [" + iCount + "]  of [" + insertStrings.Count() + "]");
                            }
                        }
                    }
                }

                objCCGenParser.objLogger.LogMsg("Before Executing Populating To Transaction Table ");

                // The copy to the main table runs only when neither table name is IGNORE, compared
                // without regard to case.
                if ((!objCCGenParser.TempTableName.ToUpper().Equals("IGNORE") && (!objCCGenParser.MainTableName.ToUpper().Equals("IGNORE"))))
                {
                   
                    if (!objCCFileJobProcessor.PopulateTableFromTemp(objCCGenParser.TempTableName, objCCGenParser.MainTableName))
                    {
                        strResMsg = "Unable to Move Data from <" + objCCGenParser.TempTableName + "> to <" + objCCGenParser.MainTableName + ">!";
                        if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                        {
                            strResMsg = "Unable to End Application Job!";
                            return -17;
                        }
                        return -16;
                    }

                }
                objCCGenParser.objLogger.LogMsg("After Executing Populating To Transaction Table ");
                // Status 001 is the in-progress value set at log insert; it is reset here so each
                // file's outcome is decided below.
                objChannelsPLog.PROCESSING_STATUS = "001";
                if (!string.IsNullOrEmpty(objCCGenParser.FetchSPName))
                {
                    String strProcName;
                    String[,] strInParameters;
                    String[,] stroutParameters;
                    JObject contentJson = new JObject();
                    // The file number is the only JSON value offered, so a procedure input can
                    // take it by naming P_FILE_NUMBER in InParameterValues; other inputs use their
                    // defaults.
                    contentJson.Add("P_FILE_NUMBER", objCCGenParser.iFileNumber);
                    objCCGenParser.objLogger.LogMsg("Before Executing Procedure 2 for Populating To Transaction Table ");
                    if (LoadSPConfiguration(strLogLocationIN, objCCGenParser.CardScheme, contentJson, objCCGenParser.FetchSPName,
                            out strProcName, out strInParameters, out stroutParameters))
                    {
                        try
                        {
                            DataTable ds;
                            string outString;
                            ds = objCCFileJobProcessor.localDB.GetDataTableFromSP(strProcName, strInParameters, stroutParameters, out outString);
                            // The third column of the third output row is compared with
                            // SUCCESSFUL; this needs at least three configured output parameters,
                            // otherwise the index exception is caught below and the file gets
                            // status 003.
                            if (stroutParameters[2, 2].Trim().ToUpper().Equals("SUCCESSFUL"))
                            {
                                objCCGenParser.objLogger.LogMsg("Transactions are successfully filled to Main table. ");
                                objChannelsPLog.PROCESSING_STATUS = "002";
                            }
                            else
                            {
                                strProcessingStatus = "Exception:" + stroutParameters[2, 2];
                                objChannelsPLog.PROCESSING_STATUS = "003";
                                objCCGenParser.objLogger.LogMsg("Transactions could not be filled to Main table, " +
                                    "with exception message as " + stroutParameters[2, 2]);
                            }
                        }
                        catch (Exception DBE)
                        {
                            strProcessingStatus = "Exception:Store Procedure Configuration Invalid, Check Logs";
                            objChannelsPLog.PROCESSING_STATUS = "003";
                            objCCGenParser.objLogger.LogMsg("Error in Store Procedure Configuration Processing with DB Exception< "
                                + objCCGenParser.FetchSPName + ">  exeption is " + DBE.Message);
                        }
                    }
                    else
                    {
                        // When the configuration cannot be read, the procedure is not run and the
                        // status stays 001.
                        objCCGenParser.objLogger.LogMsg("Error in Store Procedure Configuration Processing< " + objCCGenParser.FetchSPName + ">");
                    }
                    objCCGenParser.objLogger.LogMsg("After Executing Procedure 2 for Populating To Transaction Table ");
                }
                else
                {
                    // Without a configured procedure, a file that reached this point is marked
                    // 002.
                    objChannelsPLog.PROCESSING_STATUS = "002";
                }
                // The log row for each file is updated before the next file starts, carrying its
                // counters and status.
                if (!objCCFileJobProcessor.Upate_Channels_Process_Log(objChannelsPLog))
                {
                    strResMsg = "Unable to update Process Log!";
                    if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                    {
                        strResMsg = "Unable to End Application Job!";
                        return -15;
                    }
                    return -14;
                }
            }

            objCCGenParser.objLogger.LogMsg("Before Mvoing Files ");
            // Input files are moved to backup only after every file has been processed, and only
            // on this success path.
            if (!objCCGenParser.MoveInputFilesToBackup())
            {
                strResMsg = "Unable to Move Files to Backup folder!";
                if (!objCCFileJobProcessor.EndApplicationJob(strResMsg, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
                {
                    strResMsg = "Unable to End Application Job!";
                    return -19;
                }

                return -18;
            }

            // The job ends with "Successful" or with the last stored-procedure exception text,
            // even though the method then returns 0.
            if (!objCCFileJobProcessor.EndApplicationJob(strProcessingStatus, objCCFileJobProcessor.GetJobName(objCCGenParser.CardScheme)))
            {
                strResMsg = "Unable to End Application Job!";
                return -20;
            }
            objCCGenParser.objLogger.LogMsg("End Mvoing Files ");
            strResMsg = "Process Completed Successfully!!";
            return 0;
        }
    }
}
