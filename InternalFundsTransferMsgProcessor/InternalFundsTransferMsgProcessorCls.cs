/*
 * Builds fixed-width text request messages for an internal funds transfer and for a follow-up
 * inquiry on a transfer, and reads the response code out of each reply. Settings come from an XML
 * file beside the assembly. Nested structs are filled from those settings, the call arguments and
 * space padding, then flattened by reflection into one string, header first. LanneRoObj supplies
 * the sequence number in each message id and is handed every built message and every reply.
 * strMsgID links the calls: each header build sets it, and the parse methods record the reply
 * under it, so a parse must follow the build it answers.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LanneRo;
namespace InternalFundsTransferMsgProcessor
{
    public class InternalFundsTransferMsgProcessorCls
    {
        #region DataStructures
        /// <summary>
        /// Origin part of the header. MyStructureMarshal emits MsgSrc, then the three MsgSrcRsv
        /// strings, then MsgPgeIde. The MarshalAs attributes here and below play no part in that
        /// flattening, which reads only field types and values.
        /// </summary>
        public struct stNORLEDORMsgOrg
        {
            [MarshalAs(UnmanagedType.I1)]
            public string MsgSrc;

            [MarshalAs(UnmanagedType.Struct)]
            public stNORLEDORMsgSrcRsv MsgSrcRsv;

            [MarshalAs(UnmanagedType.I1)]
            public string MsgPgeIde;
        }
        /// <summary>
        /// Output follows this declaration order, not the order in which the builders assign the
        /// fields.
        /// </summary>
        public struct stNORLEDORMsgSrcRsv
        {
            [MarshalAs(UnmanagedType.I1)]
            public string MsgSrcEnv;
            [MarshalAs(UnmanagedType.I1)]
            public string MsgSrcPde;
            [MarshalAs(UnmanagedType.I1)]
            public string MsgLngCde;
        }
        public struct stNORLEDORMsgDst
        {
            [MarshalAs(UnmanagedType.I1)]
            public string MsgTgt;

            [MarshalAs(UnmanagedType.Struct)]
            public stNORLEDORMsgTgtRsv MsgTgtRsv;
        }
        public struct stNORLEDORMsgTgtRsv
        {
            [MarshalAs(UnmanagedType.I1)]
            public string MsgTgtEnv;
            [MarshalAs(UnmanagedType.I1)]
            public string MsgTgtRsv1;
        }
        /// <summary>
        /// Both builders leave this result block blank: ten spaces in all (3 + 2 + 3 + 1 + 1).
        /// </summary>
        public struct stNORLEDORMsgResCde
        {
            [MarshalAs(UnmanagedType.I1)]
            public string MsgResVal;

            [MarshalAs(UnmanagedType.I1)]
            public string MsgActCde;

            [MarshalAs(UnmanagedType.I1)]
            public string MsgSysCon;

            [MarshalAs(UnmanagedType.I1)]
            public string Rsv1b;

            [MarshalAs(UnmanagedType.I1)]
            public string MsgResInd;
        }
        /// <summary>
        /// Header shared by transfer and inquiry messages, which differ only in MsgProCde. The
        /// builders never assign SibDat.
        /// </summary>
        public struct stNORLEDORMsgReqHdr
        {
            [MarshalAs(UnmanagedType.I1)]
            public string MsgProCde;

            [MarshalAs(UnmanagedType.I1)]
            public string MsgMid;

            [MarshalAs(UnmanagedType.I1)]
            public string MsgStp;

            [MarshalAs(UnmanagedType.Struct)]
            public stNORLEDORMsgOrg MsgOrg;

            [MarshalAs(UnmanagedType.I1)]
            public string MsgUsrIde;

            [MarshalAs(UnmanagedType.Struct)]
            public stNORLEDORMsgDst MsgDst;

            [MarshalAs(UnmanagedType.Struct)]
            public stNORLEDORMsgResCde MsgResCde;

            [MarshalAs(UnmanagedType.I1)]
            public string SibResCde;

            [MarshalAs(UnmanagedType.I1)]
            public string SifRefNum;

            [MarshalAs(UnmanagedType.I1)]
            public string SibEnvLoc;

            [MarshalAs(UnmanagedType.I1)]
            public string SibNonRep;

            [MarshalAs(UnmanagedType.I1)]
            public string Rsv3;

            [MarshalAs(UnmanagedType.I1)]
            public string SibDat;
        }

        /// <summary>
        /// Sent as zero digits: ten each for the first two fields and four each for the last two.
        /// </summary>
        public struct stNORLEDOREatLimDat
        {
            [MarshalAs(UnmanagedType.I1)]
            public string EatVelDay;

            [MarshalAs(UnmanagedType.I1)]
            public string EatVelMth;

            [MarshalAs(UnmanagedType.I1)]
            public string EatCntDay;

            [MarshalAs(UnmanagedType.I1)]
            public string EatCntMth;

        }
        /// <summary>
        /// Sell and buy section of the transfer body. BuildMsg fills the currencies, amounts,
        /// dates, reference and flag from its arguments, and FinTokTyp from configuration. It fills
        /// the rest with blanks of set widths or with zeros.
        /// </summary>
        public struct stNORLEDORFinBwyDat
        {
            [MarshalAs(UnmanagedType.I1)]
            public string SelBuyFlg;

            [MarshalAs(UnmanagedType.I1)]
            public string CcySel;

            [MarshalAs(UnmanagedType.I1)]
            public string AmtSel;

            [MarshalAs(UnmanagedType.I1)]
            public string ValDteSel;

            [MarshalAs(UnmanagedType.I1)]
            public string CcyBuy;

            [MarshalAs(UnmanagedType.I1)]
            public string AmtBuy;

            [MarshalAs(UnmanagedType.I1)]
            public string ValDteBuy;

            [MarshalAs(UnmanagedType.I1)]
            public string BwyTrxRef;

            [MarshalAs(UnmanagedType.I1)]
            public string TmpCusNum;

            [MarshalAs(UnmanagedType.I1)]
            public string TmpIdeDat;

            [MarshalAs(UnmanagedType.I1)]
            public string FinTokTyp;

            [MarshalAs(UnmanagedType.I1)]
            public string FinTokDat;

            [MarshalAs(UnmanagedType.I1)]
            public string Rsv0;

            [MarshalAs(UnmanagedType.I1)]
            public string FinFwdDay;

            [MarshalAs(UnmanagedType.I1)]
            public string FinRatCde;

            [MarshalAs(UnmanagedType.I1)]
            public string FinFrcPst;

            [MarshalAs(UnmanagedType.I1)]
            public string EatLimFlg;

            [MarshalAs(UnmanagedType.Struct)]
            public stNORLEDOREatLimDat EatLimDat;
        }
        /// <summary>
        /// Transfer body placed after the header. BuildMsg never assigns XfrInf.
        /// </summary>
        public struct stNORLEDORMsgReqDat
        {
            [MarshalAs(UnmanagedType.I1)]
            public string CusNum;

            [MarshalAs(UnmanagedType.I1)]
            public string DebAcc;

            [MarshalAs(UnmanagedType.I1)]
            public string CreAcc;

            [MarshalAs(UnmanagedType.I1)]
            public string AppCde;

            [MarshalAs(UnmanagedType.I1)]
            public string XfrInf;

            [MarshalAs(UnmanagedType.I1)]
            public string XfrDetTxt;

            [MarshalAs(UnmanagedType.I1)]
            public string Rsv300;

            [MarshalAs(UnmanagedType.Struct)]
            public stNORLEDORFinBwyDat FinReqDat;
        }

        /// <summary>
        /// Inquiry body: the id, process code and user id of the transfer being asked about,
        /// followed by 44 spaces.
        /// </summary>
        public struct stNORLEDORMsgReqDatDbt
        {
            [MarshalAs(UnmanagedType.I1)]
            public string OrgProCde;
            [MarshalAs(UnmanagedType.I1)]
            public string OrgMid;
            [MarshalAs(UnmanagedType.I1)]
            public string OrgUsrIde;
            [MarshalAs(UnmanagedType.I1)]
            public string Rsv1;
        }
        #endregion

        #region vars
        /// <summary>
        /// ReadConfig fills these by position from the Config element; they stay null until it
        /// runs.
        /// </summary>
        public string strMsgProCde;
        public string strMsgSrc;
        public string strMsgSrcEnv;
        public string strMsgUsrIde;
        public string strMsgTgt;
        public string strMsgTgtEnv;

        public string strSibEnvUnt;
        public string strSibOrgCls;
        public string strSibCusSeg;

        public string strAppCode;
        public string strFinTokTyp;

        private string strConStr;
        private string strLogLoc;
        /// <summary>
        /// Id of the most recently built message, set by both header builders. The parse methods
        /// record replies under it, and BuildDoubtMsg reads it to point the inquiry at the earlier
        /// transfer.
        /// </summary>
        private string strMsgID;
        /// <summary>
        /// Process code for inquiry headers, read from the thirteenth child of Config.
        /// </summary>
        private string strMsgProcCodeDoubt;
        /// <summary>
        /// Object on which GetNextRQUIDSeq, InsertSentMsg and UpdateRcvdMsg are called. It is
        /// created once per instance from the two constructor arguments.
        /// </summary>
        LanneRo.LanneRo LanneRoObj;
        #endregion

        /// <summary>
        /// Does not read configuration. If BuildMsgHeader is called before ReadConfig, BuildMsg or
        /// BuildDoubtMsg, it throws on the null strMsgSrc.
        /// </summary>
        public InternalFundsTransferMsgProcessorCls(string strConnString, string strLogLocation)
        {
            strConStr = strConnString;
            strLogLoc = strLogLocation;
            LanneRoObj = new LanneRo.LanneRo(strConStr, strLogLoc);

        }
        public void ReadConfig()
        {
            XmlDocument xXmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs that the
            // file references.
            xXmlDoc.XmlResolver = null;
            string strFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The file is reloaded on every call, from the folder that holds the executing
            // assembly.
            xXmlDoc.Load(strFolder + "\\InternalFundsTransferCfg.xml");

            XmlNodeList XList = xXmlDoc.SelectNodes("/InternalFundsTransfer/Config");

            // Children are read by position from the first Config element, so their order in the
            // file decides which setting each becomes, and comment nodes count as children. A
            // missing Config element, or fewer than thirteen children, yields a null item and then
            // a NullReferenceException.
            strMsgProCde = XList[0].ChildNodes[0].InnerText;
            strMsgSrc = XList[0].ChildNodes[1].InnerText;
            strMsgSrcEnv = XList[0].ChildNodes[2].InnerText;
            strMsgUsrIde = XList[0].ChildNodes[3].InnerText;
            strMsgTgt = XList[0].ChildNodes[4].InnerText;
            strMsgTgtEnv = XList[0].ChildNodes[5].InnerText;

            strSibEnvUnt = XList[0].ChildNodes[6].InnerText;
            strSibOrgCls = XList[0].ChildNodes[7].InnerText;
            strSibCusSeg = XList[0].ChildNodes[8].InnerText;

            strAppCode = XList[0].ChildNodes[9].InnerText;
            strFinTokTyp = XList[0].ChildNodes[10].InnerText;
            // Index 11 is not read.
            strMsgProcCodeDoubt = XList[0].ChildNodes[12].InnerText;
        }

        /// <summary>
        /// Appends each string field's value as it is and flattens any other field in place as a
        /// nested struct. Widths come from the values alone, so every field must already hold its
        /// exact length. For example, MsgTgtRsv with MsgTgtEnv "X" yields "X" followed by two
        /// spaces.
        /// </summary>
        static string MyStructureMarshal(object item)
        {
            List<object> results = new List<object>();
            foreach (System.Reflection.FieldInfo field in item.GetType().GetFields())
            {
                if (field.FieldType == typeof(string))
                    results.Add(field.GetValue(item));
                else
                    results.Add(MyStructureMarshal(field.GetValue(item)));
            }
            return string.Join("", results.ToArray());
        }

        public string BuildMsgHeader()
        {
            stNORLEDORMsgReqHdr sRequestMsg = new stNORLEDORMsgReqHdr();
            sRequestMsg.MsgProCde = strMsgProCde;
            // The id is RCNS plus the next sequence value; it is kept in strMsgID so the reply can
            // be recorded against it.
            strMsgID = sRequestMsg.MsgMid = "RCNS" + LanneRoObj.GetNextRQUIDSeq();
            // Local time as 14 digits, from year down to second.
            sRequestMsg.MsgStp = DateTime.Now.ToString("yyyyMMddHHmmss");

            stNORLEDORMsgOrg sNORLEDORMsgOrg;
            // PadRight only lengthens, so a longer setting is sent whole. The other settings get
            // no padding.
            sNORLEDORMsgOrg.MsgSrc = strMsgSrc.PadRight(4, ' ');

            stNORLEDORMsgSrcRsv sNORLEDORMsgSrcRsv;
            sNORLEDORMsgSrcRsv.MsgSrcEnv = strMsgSrcEnv;
            sNORLEDORMsgSrcRsv.MsgLngCde = " ";
            sNORLEDORMsgSrcRsv.MsgSrcPde = " ";
            sNORLEDORMsgOrg.MsgSrcRsv = sNORLEDORMsgSrcRsv;
            sNORLEDORMsgOrg.MsgPgeIde = " ";
            sRequestMsg.MsgOrg = sNORLEDORMsgOrg;

            sRequestMsg.MsgUsrIde = strMsgUsrIde;

            stNORLEDORMsgDst sNORLEDORMsgDst;
            sNORLEDORMsgDst.MsgTgt = strMsgTgt;

            stNORLEDORMsgTgtRsv sNORLEDORMsgTgtRsv;
            sNORLEDORMsgTgtRsv.MsgTgtEnv = strMsgTgtEnv;
            // The " ".PadLeft(n, ' ') idiom yields exactly n spaces and is used for every blank
            // field.
            sNORLEDORMsgTgtRsv.MsgTgtRsv1 = " ".PadLeft(2, ' ');
            sNORLEDORMsgDst.MsgTgtRsv = sNORLEDORMsgTgtRsv;
            sRequestMsg.MsgDst = sNORLEDORMsgDst;

            stNORLEDORMsgResCde sNORLEDORMsgResCde;
            sNORLEDORMsgResCde.MsgResVal = " ".PadLeft(3, ' ');
            sNORLEDORMsgResCde.MsgActCde = " ".PadLeft(2, ' ');
            sNORLEDORMsgResCde.MsgSysCon = " ".PadLeft(3, ' ');
            sNORLEDORMsgResCde.Rsv1b = " ";
            sNORLEDORMsgResCde.MsgResInd = " ";
            sRequestMsg.MsgResCde = sNORLEDORMsgResCde;

            sRequestMsg.SibResCde = " ".PadLeft(7, ' ');
            sRequestMsg.SifRefNum = " ".PadLeft(12, ' ');

            // Unit and class settings, 74 spaces, the segment setting, then 9 spaces: 83
            // characters plus the lengths of the three settings.
            sRequestMsg.SibEnvLoc = strSibEnvUnt + strSibOrgCls + " ".PadLeft(74, ' ') + strSibCusSeg + " ".PadLeft(9, ' ');

            sRequestMsg.SibNonRep = " ".PadLeft(50, ' ');
            sRequestMsg.Rsv3 = " ".PadLeft(4, ' ');

            return MyStructureMarshal(sRequestMsg);
        }

        /// <summary>
        /// Same layout as BuildMsgHeader, except that MsgProCde holds the inquiry code. Like
        /// BuildMsgHeader, it replaces strMsgID with a fresh id.
        /// </summary>
        public string BuildMsgHeaderDoubt()
        {
            stNORLEDORMsgReqHdr sRequestMsg = new stNORLEDORMsgReqHdr();
            sRequestMsg.MsgProCde = strMsgProcCodeDoubt;
            strMsgID = sRequestMsg.MsgMid = "RCNS" + LanneRoObj.GetNextRQUIDSeq();
            sRequestMsg.MsgStp = DateTime.Now.ToString("yyyyMMddHHmmss");

            stNORLEDORMsgOrg sNORLEDORMsgOrg;
            sNORLEDORMsgOrg.MsgSrc = strMsgSrc.PadRight(4, ' ');

            stNORLEDORMsgSrcRsv sNORLEDORMsgSrcRsv;
            sNORLEDORMsgSrcRsv.MsgSrcEnv = strMsgSrcEnv;
            sNORLEDORMsgSrcRsv.MsgLngCde = " ";
            sNORLEDORMsgSrcRsv.MsgSrcPde = " ";
            sNORLEDORMsgOrg.MsgSrcRsv = sNORLEDORMsgSrcRsv;
            sNORLEDORMsgOrg.MsgPgeIde = " ";
            sRequestMsg.MsgOrg = sNORLEDORMsgOrg;

            sRequestMsg.MsgUsrIde = strMsgUsrIde;

            stNORLEDORMsgDst sNORLEDORMsgDst;
            sNORLEDORMsgDst.MsgTgt = strMsgTgt;

            stNORLEDORMsgTgtRsv sNORLEDORMsgTgtRsv;
            sNORLEDORMsgTgtRsv.MsgTgtEnv = strMsgTgtEnv;
            sNORLEDORMsgTgtRsv.MsgTgtRsv1 = " ".PadLeft(2, ' ');
            sNORLEDORMsgDst.MsgTgtRsv = sNORLEDORMsgTgtRsv;
            sRequestMsg.MsgDst = sNORLEDORMsgDst;

            stNORLEDORMsgResCde sNORLEDORMsgResCde;
            sNORLEDORMsgResCde.MsgResVal = " ".PadLeft(3, ' ');
            sNORLEDORMsgResCde.MsgActCde = " ".PadLeft(2, ' ');
            sNORLEDORMsgResCde.MsgSysCon = " ".PadLeft(3, ' ');
            sNORLEDORMsgResCde.Rsv1b = " ";
            sNORLEDORMsgResCde.MsgResInd = " ";
            sRequestMsg.MsgResCde = sNORLEDORMsgResCde;

            sRequestMsg.SibResCde = " ".PadLeft(7, ' ');
            sRequestMsg.SifRefNum = " ".PadLeft(12, ' ');

            sRequestMsg.SibEnvLoc = strSibEnvUnt + strSibOrgCls + " ".PadLeft(74, ' ') + strSibCusSeg + " ".PadLeft(9, ' ');

            sRequestMsg.SibNonRep = " ".PadLeft(50, ' ');
            sRequestMsg.Rsv3 = " ".PadLeft(4, ' ');

            return MyStructureMarshal(sRequestMsg);
        }

        /// <summary>
        /// Reloads configuration, builds the header (taking a new id), appends the body, and passes
        /// the result to InsertSentMsg before returning it. A null narrative, amount or reference
        /// throws when padded; the account, customer and currency arguments are used unpadded.
        /// </summary>
        public string BuildMsg(string strCustNo, string strDrAcct, string strCrAcct,string strAmountSel, string strAmountBuy, string strDRCurr, string strCRCurr, string strNarrative1, string strNarrative2, string strTrnxRef, string strSelBuyFlgOpt="B")
        {
            ReadConfig();
            string strRequestMsg = "";
            string strMsgHeader = BuildMsgHeader();
            stNORLEDORMsgReqDat sRequestBody = new stNORLEDORMsgReqDat();
            sRequestBody.CusNum = strCustNo;
            sRequestBody.DebAcc = strDrAcct;
            sRequestBody.CreAcc = strCrAcct;
            sRequestBody.AppCde = strAppCode;
            // Each narrative is padded to at least 35 characters, giving 70 when both fit; longer
            // text is not cut.
            sRequestBody.XfrDetTxt = strNarrative1.PadRight(35, ' ') + strNarrative2.PadRight(35, ' ');
            sRequestBody.Rsv300 = " ".PadLeft(391, ' ');

            stNORLEDORFinBwyDat sNORLEDORFinBwyDat;
            sNORLEDORFinBwyDat.SelBuyFlg = strSelBuyFlgOpt;
            sNORLEDORFinBwyDat.CcySel = strDRCurr;
            // Amounts are left-filled with zeros to 14 characters, so "12500" becomes
            // "00000000012500". The string is used as given, with no numeric check.
            sNORLEDORFinBwyDat.AmtSel = strAmountSel.PadLeft(14, '0');
            sNORLEDORFinBwyDat.ValDteSel = DateTime.Now.ToString("yyyyMMdd");
            sNORLEDORFinBwyDat.CcyBuy = strCRCurr;
            sNORLEDORFinBwyDat.AmtBuy = strAmountBuy.PadLeft(14, '0');
            sNORLEDORFinBwyDat.ValDteBuy = DateTime.Now.ToString("yyyyMMdd");
            // The reference is right-aligned in 8 characters, with leading spaces.
            sNORLEDORFinBwyDat.BwyTrxRef = strTrnxRef.PadLeft(8, ' ');
            sNORLEDORFinBwyDat.TmpCusNum = " ".PadLeft(6, ' ');
            sNORLEDORFinBwyDat.TmpIdeDat = " ".PadLeft(9, ' ');
            sNORLEDORFinBwyDat.FinTokTyp = strFinTokTyp;
            sNORLEDORFinBwyDat.FinTokDat = " ".PadLeft(16, ' ');
            sNORLEDORFinBwyDat.Rsv0 = " ".PadLeft(2, ' ');
            sNORLEDORFinBwyDat.FinFwdDay = " ".PadLeft(2, ' ');
            sNORLEDORFinBwyDat.FinRatCde = " ";
            sNORLEDORFinBwyDat.FinFrcPst = " ";
            sNORLEDORFinBwyDat.EatLimFlg = " ";
            stNORLEDOREatLimDat sNORLEDOREatLimDat;
            sNORLEDOREatLimDat.EatVelDay = "0000000000";
            sNORLEDOREatLimDat.EatVelMth = "0000000000";
            sNORLEDOREatLimDat.EatCntDay = "0000";
            sNORLEDOREatLimDat.EatCntMth = "0000";
            sNORLEDORFinBwyDat.EatLimDat = sNORLEDOREatLimDat;

            sRequestBody.FinReqDat = sNORLEDORFinBwyDat;

            strRequestMsg = strMsgHeader + MyStructureMarshal(sRequestBody);

            // Logged under the header's id with the FUNDS_XFER tag and today's date.
            LanneRoObj.InsertSentMsg(strMsgID, DateTime.Now.ToString("yyyyMMdd"), "", "FUNDS_XFER", "600", strRequestMsg);

            return strRequestMsg;
        }

        /// <summary>
        /// Builds an inquiry about the transfer last built by this instance, whose outcome is
        /// unknown, and records it before returning. BuildMsgHeaderDoubt assigns a new sequence id
        /// to strMsgID, so the transfer's id is kept first for OrgMid.
        /// </summary>
        public string BuildDoubtMsg()
        {
            ReadConfig();
            string strRequestMsg = "";
            // If no transfer has been built on this instance, this is null, and so is OrgMid.
            string strOrgMsgID = strMsgID;
            string strMsgHeader = BuildMsgHeaderDoubt();

            stNORLEDORMsgReqDatDbt sRequestBody = new stNORLEDORMsgReqDatDbt();
            sRequestBody.OrgMid = strOrgMsgID;
            // This is the transfer's process code, not the inquiry code used in this message's
            // header.
            sRequestBody.OrgProCde = strMsgProCde;
            sRequestBody.OrgUsrIde = strMsgUsrIde;
            sRequestBody.Rsv1 = " ".PadLeft(44, ' ');

            strRequestMsg = strMsgHeader + MyStructureMarshal(sRequestBody);

            // Logged under the new inquiry id with the DOUBT_MSG tag.
            LanneRoObj.InsertSentMsg(strMsgID, DateTime.Now.ToString("yyyyMMdd"), "", "DOUBT_MSG", "600", strRequestMsg);

            return strRequestMsg;
        }

        /// <summary>
        /// Returns the code from a transfer reply and records the reply with UpdateRcvdMsg under
        /// strMsgID. It therefore belongs after the BuildMsg whose reply it handles. A null reply
        /// throws at ToUpper.
        /// </summary>
        public string ParseRespCode(string strIncomingMsg)
        {
            string strRespCode = "";

            // Compared without regard to case. It returns TIMEOUT, but the recorded code is
            // "TIMEOUT".Substring(1, 6), which is "IMEOUT".
            if (strIncomingMsg.ToUpper() == "MQRC_NO_MSG_AVAILABLE")
            {
                strRespCode = "TIMEOUT";
                LanneRoObj.UpdateRcvdMsg(strMsgID, strIncomingMsg, strRespCode.Substring(1, 6));
            }

            else if (strIncomingMsg.Length > 88)
            {
                // The code is the five characters at offsets 83 to 87. A reply of exactly 88
                // characters also holds them but goes to the last branch.
                strRespCode = strIncomingMsg.Substring(83, 5);
                LanneRoObj.UpdateRcvdMsg(strMsgID, strIncomingMsg, strRespCode);
            }
            else
            {
                // The whole reply is returned. The recorded code is characters 1 to 6 after
                // padding to 7, so "ERR" is recorded as "RR" followed by four spaces.
                strRespCode = strIncomingMsg;
                // Padded so that a reply shorter than 7 characters, even an empty one, is recorded too.
                LanneRoObj.UpdateRcvdMsg(strMsgID, strIncomingMsg, strRespCode.PadRight(7).Substring(1, 6));
            }

            return strRespCode;
        }


        /// <summary>
        /// Same three cases as ParseRespCode, for inquiry replies, recorded under the inquiry's id.
        /// </summary>
        public string ParseRespCodeDoubt(string strIncomingMsg)
        {
            string strRespCode = "";

            if (strIncomingMsg.ToUpper() == "MQRC_NO_MSG_AVAILABLE")
            {
                strRespCode = "TIMEOUT";
                LanneRoObj.UpdateRcvdMsg(strMsgID, strIncomingMsg, strRespCode.Substring(1, 6));
            }

            else if (strIncomingMsg.Length > 352)
            {
                // Joins the characters at offsets 349 and 351, skipping 350: a reply with "Y",
                // "-", "N" there returns "YN". The recorded code is still the five characters at
                // offset 83.
                strRespCode = strIncomingMsg.Substring(349, 1) + strIncomingMsg.Substring(351, 1);
                LanneRoObj.UpdateRcvdMsg(strMsgID, strIncomingMsg, strIncomingMsg.Substring(83, 5));
            }
            else
            {
                strRespCode = strIncomingMsg;
                LanneRoObj.UpdateRcvdMsg(strMsgID, strIncomingMsg, strRespCode.PadRight(7).Substring(1, 6));
            }

            return strRespCode;
        }
    }
}
