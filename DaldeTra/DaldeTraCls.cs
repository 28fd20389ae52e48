/*
 * Sends one text request to an IBM MQ queue and waits for the matching reply, writing progress to
 * a daily log file. The constructor only stores settings. ProcessMessage does the work: it calls
 * ConnectMQ and checks the exact text it returns, opens the send and receive queues, and puts a
 * request naming the receive queue as its reply-to. It then gets the reply whose correlation id
 * equals the request's message id. Failures come back as the returned string, not as exceptions.
 * LogMsg guards file appends with one static lock shared by all instances, but the queue and
 * message fields belong to the instance and each call overwrites them.
 */
using System;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using IBM.WMQ;
using System.Collections;

namespace DaldeTra
{

    public class DaldeTraCls
    {
        /// <summary>
        /// Set by ConnectMQ, then used and disconnected within ProcessMessage.
        /// </summary>
        MQQueueManager QueueManagerObj;
        MQQueue ReqQueueObj, ResQueueObj;
        /// <summary>
        /// ReqMessageObj is kept after the put because its MessageId, filled in by the put, becomes
        /// the CorrelationId that the reply is matched on.
        /// </summary>
        MQMessage ReqMessageObj, ResMessageObj;
        /// <summary>
        /// Static, so instances that append to the same log file share one lock.
        /// </summary>
        private static readonly object lockerToLog = new object();

        /// <summary>
        /// Each instance keeps its own queue, manager, host and credential settings.
        /// </summary>
        String sSendQueueName, sReceiveQueueName, sQueueManagerName, sChannelInfo, sHostName, sHostPort, sUserID, sUserPass;
        String sChannelName, sTransportType, sConnectionName;

        String sMessage;
        /// <summary>
        /// strUID_SID_FE becomes part of the log file name, keeping logs separate per identifier.
        /// </summary>
        string strLogLocation="", strUID_SID_FE = "";

        /// <summary>
        /// Stores settings only; no connection is made until ProcessMessage calls ConnectMQ.
        /// </summary>
        public DaldeTraCls(string sQMgrName, string sSendQName, string sRecvQName, string sChannel,
            string sHost, string sPort, string sUser, string sPass, string strFileLocation, string strUID_SID)
        {
            sQueueManagerName = sQMgrName;
            sSendQueueName = sSendQName;
            sReceiveQueueName = sRecvQName;
            sChannelInfo = sChannel;
            sHostName = sHost;
            sHostPort = sPort;
            sUserID = sUser;
            sUserPass = sPass;
            strLogLocation = strFileLocation;
            strUID_SID_FE = strUID_SID;
        }

        public void LogMsg(string _debugMsg)
        {
            // Year, then two-digit month and day, giving eight digits for a four-digit year, so
            // each day writes to a new file.
            string dbgFileName = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString().PadLeft(2, '0')
                                 + DateTime.Now.Day.ToString().PadLeft(2, '0');

            bool lockTaken = false;
            try
            {
                // The ref flag records whether the lock was acquired, so finally only exits a lock
                // actually held.
                System.Threading.Monitor.Enter(lockerToLog, ref lockTaken);
                // The path is strLogLocation, a backslash, then MQ_MSG_<date>_<identifier>.log.
                // AppendAllText creates the file if it is absent.
                File.AppendAllText(
                    strLogLocation + @"\MQ_MSG_" + dbgFileName + "_" + strUID_SID_FE + ".log", DateTime.Now.Date.ToShortDateString() + " " + DateTime.Now.ToLongTimeString()
                    + " :::: " + _debugMsg + Environment.NewLine);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(lockerToLog);
            }
        }

        /// <summary>
        /// On success it returns exactly "Connected Successfully". ProcessMessage compares against
        /// that literal, so changing the text stops every send.
        /// </summary>
        public String ConnectMQ()
        {
            String ReturnResult = "";
            try
            {
                // connection properties
                System.Collections.Hashtable h = new System.Collections.Hashtable();
                // Host, port and channel make this a client connection. Hashtable.Add throws on a
                // duplicate key, and each key is added once.
                h.Add(MQC.HOST_NAME_PROPERTY, sHostName);
                h.Add(MQC.PORT_PROPERTY, sHostPort);
                h.Add(MQC.CHANNEL_PROPERTY, sChannelInfo);
                h.Add(MQC.USER_ID_PROPERTY, sUserID);
                h.Add(MQC.PASSWORD_PROPERTY, sUserPass);

                // The connection is opened here, inside the MQQueueManager constructor.
                QueueManagerObj = new MQQueueManager(sQueueManagerName, h);
                ReturnResult = "Connected Successfully";
            }

            catch (MQException mqex)
            {
                ReturnResult = " Exception: " + mqex.Message + "-" + mqex.InnerException + "-" + mqex.Data;
            }
            catch (Exception ex)
            {
                ReturnResult = "Exception: " + ex.Message;
            }
            return ReturnResult;
        }

        public String ProcessMessage(String sMsg, String sTimeOut, bool bDoubtMsg)
        {
            String ReturnResult = ConnectMQ();
            if (ReturnResult == "Connected Successfully")
            {
                try
                {
                    LogMsg("Connected Successfully, Now opening queue for output");
                    // Opened for output only, so this handle can put but not get.
                    ReqQueueObj = QueueManagerObj.AccessQueue(sSendQueueName, MQC.MQOO_OUTPUT);
                    LogMsg("Send Queue Name : " + sSendQueueName + ",MQ Output:" + MQC.MQOO_OUTPUT + ",ReqQueu:" + ReqQueueObj);
                }
                catch (MQException mqex)
                {
                    // On failure it disconnects and returns the MQ message text without logging.
                    QueueManagerObj.Disconnect();
                    return (mqex.Message);
                }

                try
                {
                    // Opens for input using the queue's own definition of whether access is shared
                    // or exclusive.
                    int iOpenOptions = MQC.MQOO_INPUT_AS_Q_DEF;
                    ResQueueObj = QueueManagerObj.AccessQueue(sReceiveQueueName, iOpenOptions);
                    LogMsg("Connect to reply/response queue now");
                    LogMsg("RecieveQName : " + sReceiveQueueName + ",iOpenOptions:" + iOpenOptions);
                }
                catch (MQException mqex)
                {
                    QueueManagerObj.Disconnect();
                    return (mqex.Message);
                }

                try
                {
                    sMessage = sMsg;
                    ReqMessageObj = new MQMessage();
                    ReqMessageObj.Format = MQC.MQFMT_NONE;
                    ReqMessageObj.CharacterSet = 1256;
                    ReqMessageObj.MessageType = MQC.MQMT_REQUEST;
                    ReqMessageObj.Report = MQC.MQRO_NONE;
                    ReqMessageObj.ReplyToQueueName = sReceiveQueueName;
                    ReqMessageObj.ReplyToQueueManagerName = sQueueManagerName;

                    // The request is trimmed, so leading and trailing whitespace is not sent.
                    ReqMessageObj.WriteString(sMessage.Trim());

                    MQPutMessageOptions pmo = new MQPutMessageOptions();
                    // Without syncpoint the put is visible at once, with no commit needed before a
                    // responder can read it.
                    pmo.Options = MQC.MQPMO_NO_SYNCPOINT;
                    ReqQueueObj.Put(ReqMessageObj, pmo);
                    LogMsg("Send message on request queue");
                    LogMsg("ReqMessage Format : " + MQC.MQFMT_NONE + ",MessageType:" +
                        MQC.MQMT_REQUEST + ",ReplyToQueueName:" + sReceiveQueueName + ",Message: " + sMessage.Trim());
                    // Only the request queue is closed here; the receive queue stays open for the
                    // get below.
                    if (ReqQueueObj.OpenStatus == true)
                        ReqQueueObj.Close();
                }
                catch (MQException mqex)
                {
                    QueueManagerObj.Disconnect();
                    return (mqex.Message);
                }
                ResMessageObj = new MQMessage();
                ResMessageObj.CorrelationId = ReqMessageObj.MessageId;
                MQGetMessageOptions gmo = new MQGetMessageOptions();
                try
                {
                    gmo.Options = MQC.MQGMO_NO_SYNCPOINT;
                    gmo.Options = MQC.MQGMO_WAIT;

                    // Waits up to 60000 ms, which is 60 seconds. On timeout, Get throws
                    // MQException, which is handled in the catch below.
                    gmo.WaitInterval = 60000;
                    gmo.MatchOptions = MQC.MQMO_MATCH_MSG_ID | MQC.MQMO_MATCH_CORREL_ID;
                    LogMsg("Try to receive/read the response message");
                    ResQueueObj.Get(ResMessageObj, gmo);
                    LogMsg("...");
                    // Both branches set character set 1256 before reading, because it controls how
                    // ReadString converts the body. The bDoubtMsg branch also sets encoding 420.
                    if (bDoubtMsg)
                    {
                        ResMessageObj.Encoding = 420;
                        ResMessageObj.CharacterSet = 1256;
                    }
                    else ResMessageObj.CharacterSet = 1256;
                    // Reads the whole body and reuses sMsg to hold the reply text returned at the
                    // end.
                    sMsg = ResMessageObj.ReadString(ResMessageObj.MessageLength);
                    LogMsg("Message Received: <" + sMsg + ">");
                }

                catch (MQException mqex)
                {
                    // Logs the exception details and returns its message; the finally block still
                    // runs afterwards.
                    LogMsg("Exception in MQ Processing, below are the Exception Details:");
                    LogMsg("CompCode:" + mqex.CompCode);
                    LogMsg("Completion Code :" + mqex.CompletionCode);
                    LogMsg("Data: " + mqex.Data);
                    LogMsg("Inner Exception: " + mqex.InnerException);
                    LogMsg("Message: " + mqex.Message);
                    LogMsg("Source : " + mqex.Source);
                    LogMsg("Reason Code: " + mqex.Reason);
                    LogMsg("Reason : " + mqex.Reason);
                    return (mqex.Message);
                }
                // Runs whether a reply was read or not; an earlier failure disconnects in its catch,
                // which closes the queues that are still open.
                finally
                {
                    // Closes and disconnects only what is still open.
                    if (ResQueueObj.OpenStatus == true)
                        ResQueueObj.Close();
                    if (QueueManagerObj.OpenStatus == true)
                        QueueManagerObj.Disconnect();
                }
            }
            else
            {
                LogMsg("Error in conneting MQ Manager<" + ReturnResult + ">");
                // The prefix is followed directly by ConnectMQ's own failure text.
                return ("Error in conneting MQ Manager" + ReturnResult);
            }

            // Callers get reply text and error text through the same string, with nothing else to
            // tell them apart.
            return sMsg;
        }
    }
}
