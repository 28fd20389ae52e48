// Example: a funds transfer and an inquiry about it, sent over MQ (the in-memory stand-in) while a
// thread plays the core banking host's part. Both messages and replies are recorded in MQ_MSG.
// Usage: FundsTransfer.exe [customer debitAccount creditAccount amount] [--no-responder]
using System;
using System.Collections;
using System.Threading;
using DaldeTra;
using IBM.WMQ;
using InternalFundsTransferMsgProcessor;

namespace FundsTransfer
{
    public class Program
    {
        public const string QueueManagerName = "QM.BACKOFFICE";
        public const string RequestQueueName = "CORE.FT.REQUEST";
        public const string ReplyQueueName = "CORE.FT.REPLY";

        public static int Main(string[] args)
        {
            bool bResponder = Array.IndexOf(args, "--no-responder") < 0;
            string[] values = Array.FindAll(args, s => !s.StartsWith("--"));
            if (values.Length < 4)
                values = new[] { "123456", "0110000001001", "0110000002002", "150000" };
            string strLogLocation = AppDomain.CurrentDomain.BaseDirectory;

            InternalFundsTransferMsgProcessorCls objProcessor = new InternalFundsTransferMsgProcessorCls("Data Source=backoffice; User Id=; Password=;", strLogLocation);
            DaldeTraCls objMQ = new DaldeTraCls(QueueManagerName, RequestQueueName, ReplyQueueName, "BOFF.SVRCONN", "127.0.0.1", "1414", "", "", strLogLocation, "EXAMPLE");
            if (bResponder)
                StartCoreBankingHost();

            string strRequest = objProcessor.BuildMsg(values[0], values[1], values[2], values[3], values[3], "SAR", "SAR", "Internal transfer", "Back office", "1");
            Console.WriteLine("Transfer request: <" + strRequest + ">");
            Console.WriteLine("Transfer response code: " + objProcessor.ParseRespCode(objMQ.ProcessMessage(strRequest, "600", false)));
            if (!bResponder)
                return 0;

            string strInquiry = objProcessor.BuildDoubtMsg();
            Console.WriteLine("Inquiry request: <" + strInquiry + ">");
            Console.WriteLine("Inquiry response: " + objProcessor.ParseRespCodeDoubt(objMQ.ProcessMessage(strInquiry, "600", true)));
            return 0;
        }

        // The core banking host's part and no more: each request is taken off the request queue and
        // answered on its reply queue, correlated to its MessageId, with response code 00000 at
        // offset 83 and, for an inquiry, the original's status "P" and "Y" at offsets 349 and 351.
        public static void StartCoreBankingHost()
        {
            Thread host = new Thread(() =>
            {
                MQQueueManager objQueueManager = new MQQueueManager(QueueManagerName, new Hashtable());
                MQQueue objRequests = objQueueManager.AccessQueue(RequestQueueName, MQC.MQOO_INPUT_AS_Q_DEF);
                while (true)
                {
                    MQMessage objRequest = new MQMessage();
                    try
                    {
                        objRequests.Get(objRequest, new MQGetMessageOptions { Options = MQC.MQGMO_WAIT, WaitInterval = int.MaxValue });
                    }
                    catch (MQException)
                    {
                        continue;
                    }
                    char[] reply = objRequest.ReadString(objRequest.MessageLength).PadRight(360).ToCharArray();
                    "00000".CopyTo(0, reply, 83, 5);
                    reply[349] = 'P';
                    reply[351] = 'Y';
                    MQMessage objReply = new MQMessage { CorrelationId = objRequest.MessageId };
                    objReply.WriteString(new string(reply));
                    objQueueManager.AccessQueue(objRequest.ReplyToQueueName, MQC.MQOO_OUTPUT).Put(objReply, new MQPutMessageOptions());
                }
            });
            host.IsBackground = true;
            host.Start();
        }
    }
}
