using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SettlProcessor;

namespace EvlevexCSGenParser
{
    /// <summary>
    /// One record layout of the clearing file: the lines that start with strRecordType, cut into
    /// fixed-width fields. A layout without strTempTable (a header or trailer) is read but not loaded.
    /// </summary>
    public class TransactionRecord
    {
        public string strRecordType;
        public string strTempTable;
        public List<RecordField> lstFields = new List<RecordField>();
    }

    public class RecordField
    {
        public string strName;
        public int iStart;
        public int iLength;
    }

    /// <summary>
    /// Reads a card scheme's <CS>_Config.xml and its clearing files. Input and backup folders are
    /// taken relative to the config folder unless they are absolute.
    /// </summary>
    public class CSGenericParser
    {
        public Logger objLogger;
        public string sProcessingDate;
        private string strConfigLocation;

        public string DBName;
        public string DBUser;
        public string DBPass;
        public string CardScheme;
        public int ChannelNo;
        public string InputFileName;
        public string FileNameDtFmt;
        public string InputFileLocation;
        public string BackupFileLocation;
        public int NoOfRequiredFiles;
        public string TrailerRecordType;
        public string VerifyHealth;
        public bool CheckProcessLog;
        public bool TruncateTempTable;
        public string TempTableName;
        public string MainTableName;
        public string FileNumberSeqName;
        public int NoOfBulkInserts;
        public bool Debug;
        public string FetchSPName;
        public List<TransactionRecord> lstTrnRcs = new List<TransactionRecord>();

        public long iFileNumber;
        public int iNoOfRejectedRecords;
        private string[] strFoundFiles = new string[0];

        public CSGenericParser(string strLogLocationIN, string strProcDate)
        {
            strConfigLocation = strLogLocationIN;
            sProcessingDate = strProcDate;
            objLogger = new Logger(strLogLocationIN, "CS");
        }

        /// <summary>
        /// instId carries the licence verdict. The verification it needs can't be had here, so no
        /// scheme is licensed and instId is always "Invalid License".
        /// </summary>
        public bool Load(string strConfigXmlFile, out string instId)
        {
            instId = "Invalid License";
            try
            {
                XmlDocument xmlConfig = new XmlDocument();
                xmlConfig.Load(strConfigXmlFile);
                XmlElement root = xmlConfig.DocumentElement;
                Func<string, string> value = name => root[name] == null ? null : root[name].InnerText.Trim();

                DBName = value("DBName");
                DBUser = value("DBUser");
                DBPass = value("DBPass");
                CardScheme = value("CardScheme");
                ChannelNo = Convert.ToInt32(value("ChannelNo"));
                InputFileName = value("InputFileName");
                FileNameDtFmt = value("FileNameDtFmt");
                InputFileLocation = Path.Combine(strConfigLocation, value("InputFileLocation"));
                BackupFileLocation = Path.Combine(strConfigLocation, value("BackupFileLocation"));
                NoOfRequiredFiles = Convert.ToInt32(value("NoOfRequiredFiles"));
                TrailerRecordType = value("TrailerRecordType");
                VerifyHealth = value("VerifyHealth");
                CheckProcessLog = value("CheckProcessLog") == "true";
                TruncateTempTable = value("TruncateTempTable") == "true";
                TempTableName = value("TempTableName");
                MainTableName = value("MainTableName");
                FileNumberSeqName = value("FileNumberSeqName");
                NoOfBulkInserts = Convert.ToInt32(value("NoOfBulkInserts"));
                Debug = value("Debug") == "true";
                FetchSPName = value("FetchProc");

                lstTrnRcs.Clear();
                foreach (XmlElement record in root.SelectNodes("Records/Record"))
                {
                    TransactionRecord trnRc = new TransactionRecord();
                    trnRc.strRecordType = record.GetAttribute("RecordType");
                    trnRc.strTempTable = record.HasAttribute("TempTable") ? record.GetAttribute("TempTable") : null;
                    foreach (XmlElement field in record.SelectNodes("Field"))
                    {
                        trnRc.lstFields.Add(new RecordField { strName = field.GetAttribute("Name"), iStart = Convert.ToInt32(field.GetAttribute("Start")), iLength = Convert.ToInt32(field.GetAttribute("Length")) });
                    }
                    lstTrnRcs.Add(trnRc);
                }

                objLogger.strCSName = CardScheme;
                objLogger.LogMsg("Configuration Loaded Successfully!! ");
                return true;
            }
            catch (Exception ex)
            {
                objLogger.LogMsg("Exception in loading configuration : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A file name pattern with the processing date in place of FileNameDtFmt, e.g.
        /// "MADA_CLR_YYMMDD*.TXT" on 240131 gives "MADA_CLR_240131*.TXT".
        /// </summary>
        private string ForProcessingDate(string strPattern)
        {
            string strFormat = FileNameDtFmt.Replace("Y", "y").Replace("D", "d").Replace("m", "M");
            string strDate = DateTime.ParseExact(sProcessingDate, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString(strFormat);
            return strPattern.ToUpper().Replace(FileNameDtFmt, strDate);
        }

        /// <summary>
        /// Finds the processing date's input files. They are there in the required number when
        /// exactly NoOfRequiredFiles match, or at least one when NoOfRequiredFiles is 0.
        /// </summary>
        public bool checkInputFileExists(out int iNoOfInputFiles, out string[] strInputFileNames)
        {
            strFoundFiles = Directory.Exists(InputFileLocation) ? Directory.GetFiles(InputFileLocation, ForProcessingDate(InputFileName)) : new string[0];
            Array.Sort(strFoundFiles, StringComparer.Ordinal);
            iNoOfInputFiles = strFoundFiles.Length;
            strInputFileNames = strFoundFiles.Select(f => InputFileLocation + "\\" + Path.GetFileName(f)).ToArray();
            objLogger.LogMsg("Input files found for " + sProcessingDate + ": " + iNoOfInputFiles);
            return iNoOfInputFiles > 0 && (NoOfRequiredFiles == 0 || iNoOfInputFiles == NoOfRequiredFiles);
        }

        /// <summary>
        /// Checks one input file: it exists, is not empty and, where the layout has a trailer, ends
        /// in a trailer whose count equals the records between the header and the trailer.
        /// </summary>
        public bool CheckFileHealth(string strFileName, out string strResMsg)
        {
            string strPath = Path.Combine(InputFileLocation, ForProcessingDate(strFileName));
            if (!File.Exists(strPath))
            {
                strResMsg = "File " + Path.GetFileName(strPath) + " not found";
                return false;
            }
            string[] lines = File.ReadAllLines(strPath);
            if (lines.Length == 0)
            {
                strResMsg = "File " + Path.GetFileName(strPath) + " is empty";
                return false;
            }
            if (!string.IsNullOrEmpty(TrailerRecordType))
            {
                string strTrailer = lines[lines.Length - 1];
                int iCount;
                if (!strTrailer.StartsWith(TrailerRecordType) || !int.TryParse(strTrailer.Substring(TrailerRecordType.Length).Trim(), out iCount))
                {
                    strResMsg = "File " + Path.GetFileName(strPath) + " has no trailer record";
                    return false;
                }
                if (iCount != lines.Length - 2)
                {
                    strResMsg = "File " + Path.GetFileName(strPath) + " trailer count " + iCount + " differs from its " + (lines.Length - 2) + " records";
                    return false;
                }
            }
            strResMsg = "";
            return true;
        }

        /// <summary>
        /// One INSERT for each line of the current input file (InputFileName) into its layout's temp
        /// table, with the file number first; null for a line whose layout is not loaded. A line
        /// that fits no layout is left out and counted in iNoOfRejectedRecords. Null on failure.
        /// </summary>
        public string[] prepareInsertStatements()
        {
            iNoOfRejectedRecords = 0;
            try
            {
                List<string> statements = new List<string>();
                foreach (string line in File.ReadAllLines(InputFileLocation + "\\" + InputFileName))
                {
                    TransactionRecord trnRc = lstTrnRcs.FirstOrDefault(r => line.StartsWith(r.strRecordType) && r.lstFields.All(f => f.iStart + f.iLength <= line.Length));
                    if (trnRc == null)
                    {
                        iNoOfRejectedRecords++;
                        if (Debug)
                            objLogger.LogMsg("Rejected line: " + line);
                        continue;
                    }
                    if (trnRc.strTempTable == null)
                    {
                        statements.Add(null);
                        continue;
                    }
                    StringBuilder sb = new StringBuilder("INSERT INTO " + trnRc.strTempTable + " (FILE_NUMBER");
                    foreach (RecordField field in trnRc.lstFields)
                        sb.Append(", " + field.strName);
                    sb.Append(") VALUES (" + iFileNumber);
                    foreach (RecordField field in trnRc.lstFields)
                        sb.Append(", '" + line.Substring(field.iStart, field.iLength).Trim().Replace("'", "''") + "'");
                    statements.Add(sb.Append(")").ToString());
                }
                return statements.ToArray();
            }
            catch (Exception ex)
            {
                objLogger.LogMsg("Exception in prepareInsertStatements : " + ex.Message);
                return null;
            }
        }

        public bool MoveInputFilesToBackup()
        {
            try
            {
                Directory.CreateDirectory(BackupFileLocation);
                foreach (string strFile in strFoundFiles)
                {
                    string strTarget = Path.Combine(BackupFileLocation, Path.GetFileName(strFile));
                    File.Delete(strTarget);
                    File.Move(strFile, strTarget);
                }
                return true;
            }
            catch (Exception ex)
            {
                objLogger.LogMsg("Exception in MoveInputFilesToBackup : " + ex.Message);
                return false;
            }
        }
    }
}
