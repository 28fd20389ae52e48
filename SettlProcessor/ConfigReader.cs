/*
 * Reads two XML configuration sources for a settlement run. Load fills the general settings
 * properties (database name and credentials, procedure names, output file name, date pattern,
 * delimiter, header/footer mode, bank code, settlement type) from one file. After loading, it
 * points the logger at a file named for the loaded settlement type. LoadSPConfiguration opens a
 * per-settlement-type file, finds the element named after a procedure key, and turns its
 * comma-separated lists into the name/type/value arrays that DBProcessor.GetDataTableFromSP
 * consumes, taking input values from a JSON object where it has them. Load runs first, because
 * callers pass its properties into LoadSPConfiguration.
 */
using System;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace SettlProcessor
{
    public class ConfigReader
    {
        /// <summary>
        /// Created by the constructor; Load later changes its strCSName to SettleType, so messages
        /// logged before and after loading can land in different log files.
        /// </summary>
        Logger objLogger;

        private string sDBName;
        private string sDBUser;

        private string sDBPass;
        private string sSettleType;

        private string strFetchSPName;
        private string sProcessedFileLocation;

        private string sOutputFileName;

        private string strFetchSPUpdateName;

        private string sFileNameDtFmt;
        private string sDelimiter;

        private string sGenHeaderFooter;

        private string sBankBinCode;
        private const string XML_DB_ROOT_NODE = "EvlevexDBCfg";
        /// <summary>
        /// Child element names under a procedure node; these are compared case-sensitively, while
        /// the procedure node itself is matched ignoring case.
        /// </summary>
        private const string XML_OBJ_NAME = "ObjectName";
        private const string XML_IN_PARAM_NAMES = "InParameterNames";
        private const string XML_IN_PARAM_TYPES = "InParameterTypes";
        private const string XML_IN_PARAM_VALUES = "InParameterValues";
        private const string XML_IN_PARAM_DEF_VALUES = "InParameterDefValues";
        private const string XML_OUT_PARAM_NAMES = "OutParameterNames";
        private const string XML_OUT_PARAM_TYPES = "OutParameterTypes";
        /// <summary>
        /// Raw comma-split lists from the latest LoadSPConfiguration call; position i in the names,
        /// types, values and default-values lists describes the same input parameter, and position
        /// j in the two output lists describes the same output parameter.
        /// </summary>
        private string[] inParamNames;
        private string[] inParamTypes;
        private string[] inParamValues;
        private string[] inParamDefValues;
        private string[] outParamNames;
        private string[] outParamTypes;
        public string ProcessedFileLocation
        {
            get { return sProcessedFileLocation; }
            set { sProcessedFileLocation = value; }
        }
        public string DBName
        {
            get { return sDBName; }
            set { sDBName = value; }
        }
        public string DBUser
        {
            get { return sDBUser; }
            set { sDBUser = value; }
        }
        public string DBPass
        {
            get { return sDBPass; }
            set { sDBPass = value; }
        }
        public string FetchSPName
        {
            get { return strFetchSPName; }
            set { strFetchSPName = value; }
        }
        public string FetchSPUpdateName
        {
            get { return strFetchSPUpdateName; }
            set { strFetchSPUpdateName = value; }
        }
        public string OutputFileName
        {
            get { return sOutputFileName; }
            set { sOutputFileName = value; }
        }
        public string SettleType
        {
            get { return sSettleType; }
            set { sSettleType = value; }
        }
        public string FileNameDtFmt
        {
            get { return sFileNameDtFmt; }
            set { sFileNameDtFmt = value; }
        }
        public string GenHeaderFooter
        {
            get { return sGenHeaderFooter; }
            set { sGenHeaderFooter = value; }
        }
        public string BankBinCode
        {
            get { return sBankBinCode; }
            set { sBankBinCode = value; }
        }
        public string Delimiter
        {
            get { return sDelimiter; }
            set { sDelimiter = value; }
        }
        /// <summary>
        /// Only the logger is set up here; every configuration property stays null until Load runs.
        /// </summary>
        public ConfigReader(string strLogLocationIN, string sCallerName)
        {
            objLogger = new Logger(strLogLocationIN, sCallerName);
        }

        // initialize
        private void initializeConfigurationVariables()
        {
            // Only these eight fields are reset, so FileNameDtFmt, Delimiter, GenHeaderFooter and
            // BankBinCode keep values from an earlier Load when the new file lacks their elements.
            sDBName = null;
            sDBUser = null;
            sDBPass = null;
            sSettleType = null;
            strFetchSPName = null;
            strFetchSPUpdateName = null;
            sProcessedFileLocation = null;
            sOutputFileName = null;
        }
        /// <summary>
        /// Returns true with strProcName set and, when parameter lists are present, an [n,3] input
        /// array of name, type and value plus an [m,3] output array of name and type whose value
        /// column is left for GetDataTableFromSP to fill. Returns false when list lengths disagree
        /// or anything throws, including a missing or malformed file; the parameter arrays are then
        /// null, while strProcName may already hold a name read before the failure.
        /// </summary>
        public virtual bool LoadSPConfiguration(string strLogLocation,string settl_type, JObject content, string strFuncName, out string strProcName, out string[,] strInParameters, out string[,] stroutParameters)
        {
            // With location L and type T the file read is L\T_Settl_DB_Config.xml, so each
            // settlement type has its own procedure definitions in the log folder.
            string strfilePath = strLogLocation + @"\" + settl_type + "_Settl_DB_Config.xml";
            // This local logger hides the field and writes to the log named after settl_type, not
            // after the caller name given to the constructor.
            Logger objLogger = new Logger(strLogLocation, settl_type);
            strProcName = "";
            strInParameters = null;
            stroutParameters = null;
            // The lists are read anew for each procedure, so none is left from an earlier one.
            inParamNames = inParamTypes = inParamValues = inParamDefValues = outParamNames = outParamTypes = null;
            try
            {
                if (content != null)
                    objLogger.LogMsg("content are read as :"+ content.ToString());
           

                XmlElement xmlConfigElement;
                XmlDocument xmlConfig = new XmlDocument();
                xmlConfig.Load(strfilePath);
                xmlConfigElement = xmlConfig.DocumentElement;
             

                if (xmlConfigElement != null && xmlConfigElement.ChildNodes.Count > 0)
                {
                    foreach (XmlNode childNode in xmlConfigElement.ChildNodes)
                    {

                        // Procedure elements are matched ignoring case, so a key of fetchproc
                        // finds FETCHPROC; when several elements match, a later one overwrites
                        // whatever lists it also defines.
                        if (childNode.Name.ToUpper() != strFuncName.ToUpper())
                        {
                            continue;
                        }
                        else
                        {
                            foreach (XmlNode cNode in childNode.ChildNodes)
                            {
                                // Comments are skipped explicitly; any other unrecognised element
                                // matches no branch below and is ignored.
                                if (cNode.NodeType == XmlNodeType.Comment)
                                    continue;

                                // Split keeps blanks and surrounding spaces, so "a, b" gives "a"
                                // and " b"; every entry is trimmed when the arrays are built
                                // further down.
                                if (cNode.Name == XML_OBJ_NAME)
                                    strProcName = cNode.InnerText;

                                else if (cNode.Name == XML_IN_PARAM_NAMES)
                                    inParamNames = cNode.InnerText.Split(',');

                                else if (cNode.Name == XML_IN_PARAM_TYPES)
                                    inParamTypes = cNode.InnerText.Split(',');

                                else if (cNode.Name == XML_IN_PARAM_VALUES)
                                    inParamValues = cNode.InnerText.Split(',');

                                else if (cNode.Name == XML_IN_PARAM_DEF_VALUES)
                                    inParamDefValues = cNode.InnerText.Split(',');

                                else if (cNode.Name == XML_OUT_PARAM_NAMES)
                                    outParamNames = cNode.InnerText.Split(',');

                                else if (cNode.Name == XML_OUT_PARAM_TYPES)
                                    outParamTypes = cNode.InnerText.Split(',');
                            }

                        }


                    }

                }


                // A procedure defined with an ObjectName and neither name list counts as
                // parameterless: true is returned with both parameter arrays null, which
                // GetDataTableFromSP skips.
                if (inParamNames == null && outParamNames == null && !string.IsNullOrWhiteSpace(strProcName))

                    return true;

                objLogger.LogMsg("Procedure Name Read as:" + strProcName);
                // This log line reads the length of every list except the values list, so when any
                // of them is absent the resulting exception is caught below and the method returns
                // false.
                objLogger.LogMsg(" Parameters Length Read as : inParamNames.Length" + inParamNames.Length + " inParamTypes.Length-" + inParamTypes.Length + " inParamDefValues.Length-" + inParamDefValues.Length + " outParamNames.Length-" + outParamNames.Length + " outParamTypes.Length-" + outParamTypes.Length);
               
                // All four input lists need one entry per parameter and the two output lists must
                // match each other; otherwise nothing is built and false is returned.
                if (inParamNames.Length == inParamTypes.Length && inParamTypes.Length == inParamValues.Length && inParamTypes.Length == inParamDefValues.Length && outParamNames.Length == outParamTypes.Length)
                {
                    //Input Parameters Values
                    strInParameters = new string[inParamNames.Length, 3];
                    for (int i = 0; i < inParamNames.Length; i++)
                    {
                        strInParameters[i, 0] = inParamNames[i].Trim();
                        strInParameters[i, 1] = inParamTypes[i].Trim();
                        inParamValues[i] = inParamValues[i].Trim();
                        // The values list holds JSON property names, not values. When content has
                        // that property, its string form is used; otherwise the trimmed default is
                        // used. For example, a values entry P_Settl_Date with content carrying
                        // that key passes the caller's date string, while an entry naming a key
                        // absent from content falls back to InParameterDefValues.
                        strInParameters[i, 2] = content != null &&  content[inParamValues[i]]!=null?content[inParamValues[i]].ToString()  : inParamDefValues[i].Trim();
                        objLogger.LogMsg(" Input Parameters Values are Read as : strInParameters[" + i + ", 0] -" +strInParameters[i, 0]);
                        objLogger.LogMsg(" Input Parameters Values are Read as : strInParameters[" + i + ", 1] -" + strInParameters[i, 1]);
                        objLogger.LogMsg(" Input Parameters Values are Read as : strInParameters[" + i + ", 2] -" + strInParameters[i, 2]);
                    }

                    //Output Param Receivers Array
                    stroutParameters = new string[outParamTypes.Length, 3];

                    // Column 2 of each output row stays null here; GetDataTableFromSP writes each
                    // VARCHAR or NUMBER output's returned value into it.
                    for (int j = 0; j < outParamNames.Length; j++)
                    {
                        stroutParameters[j, 0] = outParamNames[j].Trim();
                        stroutParameters[j, 1] = outParamTypes[j].Trim();
                    }
                  
                    return true;
            }

                // Reached only when the list lengths disagree.
                return false;
            }
            catch (Exception ex)
            {
                // Covers a missing or unreadable XML file as well as absent parameter lists;
                // callers see only false.
                objLogger.LogMsg("Exception inside LoadSPConfiguration : " + ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Parses the file once and hands both the parsed document and the path to the overload
        /// below; a file or parse error is logged here and gives false.
        /// </summary>
        public bool Load(string strConfigXmlFile)
        {

            objLogger.LogMsg("Start loading configuration ");

            try
            {
                XmlDocument xmlConfig = new XmlDocument();
                xmlConfig.Load(strConfigXmlFile);

                if (Load(xmlConfig, strConfigXmlFile))
                    return true;
                else
                    return false;

            }

            catch (Exception ex)
            {
                objLogger.LogMsg("Exception in loading configuration : " + ex.Message);
                return false;
            }

        }

        public virtual bool Load(XmlDocument xmlConfig, string strConfigXmlFile)
        {
            try
            {
                initializeConfigurationVariables();


                XmlElement xmlConfigElement;
                XmlDocument xmlConfig1 = new XmlDocument();
                // The file is parsed again from the path only to check that its root has child
                // elements; the setting values themselves are taken from the xmlConfig argument.
                xmlConfig1.Load(strConfigXmlFile);
                xmlConfigElement = xmlConfig1.DocumentElement;


                if (xmlConfigElement != null && xmlConfigElement.ChildNodes.Count > 0)
                {
                    // Database
                    xmlConfigElement = xmlConfig.DocumentElement["DBName"];
                    // The XmlElement indexer on the line above returns the first direct child
                    // element of the root with that name, or null. A missing setting therefore
                    // leaves its property as it was, and the later settings are still read.
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        DBName = xmlConfigElement.InnerText;

                    xmlConfigElement = xmlConfig.DocumentElement["DBUser"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        DBUser = xmlConfigElement.InnerText;


                    xmlConfigElement = xmlConfig.DocumentElement["DBPass"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        DBPass = xmlConfigElement.InnerText;



                    xmlConfigElement = xmlConfig.DocumentElement["FetchProc"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        FetchSPName = xmlConfigElement.InnerText;


                    xmlConfigElement = xmlConfig.DocumentElement["UpdateProc"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        FetchSPUpdateName = xmlConfigElement.InnerText;


                    xmlConfigElement = xmlConfig.DocumentElement["ProcessedFileLocation"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        ProcessedFileLocation = xmlConfigElement.InnerText;


                    xmlConfigElement = xmlConfig.DocumentElement["OutputFileName"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        OutputFileName = xmlConfigElement.InnerText;



                    xmlConfigElement = xmlConfig.DocumentElement["Delimiter"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        Delimiter = xmlConfigElement.InnerText;


                    xmlConfigElement = xmlConfig.DocumentElement["FileNameDtFmt"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        FileNameDtFmt = xmlConfigElement.InnerText;


                    xmlConfigElement = xmlConfig.DocumentElement["GenHeaderFooter"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        GenHeaderFooter = xmlConfigElement.InnerText;


                    xmlConfigElement = xmlConfig.DocumentElement["BankBinCode"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        BankBinCode = xmlConfigElement.InnerText;


                    xmlConfigElement = xmlConfig.DocumentElement["SettleType"];
                    if (xmlConfigElement != null && xmlConfigElement.InnerText != null)
                        SettleType = xmlConfigElement.InnerText;

                    // From here on, this reader's messages go to the log file named for the
                    // configured settlement type.
                    objLogger.strCSName = SettleType;
                    objLogger.LogMsg("Configuration Loaded Successfully!! ");


                }

                // True is returned even when the root has no child elements, in which case no
                // property was set.
                return true;
            }
            catch (Exception ex)
            {
                objLogger.LogMsg("Exception in Load(XmlDocument xmlConfig) : " + ex.Message);
                return false;
            }
        }

    }
}
