/*
 * Sends funds-transfer and inquiry messages through DaldeTraCls over IBM.WMQ queues and checks the
 * mq_msg rows that record each request and its reply. A core-banking host is started once per test
 * class. It answers on Program's request and reply queues; queues it does not serve get no answer
 * and time out. Building a message with InternalFundsTransferMsgProcessorCls records it in mq_msg.
 * Sending it and parsing the reply both fill in that same row, which Received reads back.
 * BuildDoubtMsg builds its inquiry from the processor's last built request. The last tests check
 * LanneRo's sequence, truncation and login-failure logging directly.
 */
using System.IO;
using System.Reflection;
using DaldeTra;
using FundsTransfer;
using IBM.WMQ;
using InternalFundsTransferMsgProcessor;
using Xunit;

namespace Settlement.Tests
{
    public class FundsTransferTests
    {
        private const string ConnectionString = "Data Source=backoffice; User Id=; Password=;";
        /// <summary>
        /// One log folder is shared by every test in the class and is created when the type loads.
        /// </summary>
        private static readonly string LogDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ft_logs")).FullName;

        static FundsTransferTests()
        {
            // Runs once, before the first test of this class uses the queues.
            Program.StartCoreBankingHost();
        }

        private static DaldeTraCls Mq(string requestQueue, string replyQueue)
        {
            // Only the queue names vary between tests; every other connection value is the same.
            return new DaldeTraCls(Program.QueueManagerName, requestQueue, replyQueue, "BOFF.SVRCONN", "127.0.0.1", "1414", "", "", LogDir, "TEST");
        }

        private static string Received(string request)
        {
            // msg_rquid is characters 9 to 20 of the message, counting from 1, which are the 12
            // characters after an 8-character type. For "FTINTXFRRCNS12345678..." that gives
            // RCNS12345678.
            object received = TestDb.Scalar("SELECT msg_received FROM mq_msg WHERE msg_to_send = @p0 AND msg_rquid = substr(@p0, 9, 12)", request);
            Assert.NotNull(received);
            // NotNull proves that the row exists. A row with no reply yet still comes back
            // non-null, and "as string" turns it into null, which the round-trip test expects
            // before sending.
            return received as string;
        }

        [Fact]
        public void Transfer_RoundTrip_RecordsRequestAndReply()
        {
            InternalFundsTransferMsgProcessorCls processor = new InternalFundsTransferMsgProcessorCls(ConnectionString, LogDir);
            string request = processor.BuildMsg("900100", "0110000001001", "0220000002002", "2500075", "2500075", "SAR", "SAR", "Rent", "March", "42");

            Assert.StartsWith("FTINTXFRRCNS", request);
            // The amount 2500075 follows "BSAR" zero-padded to 14 digits: 00000002500075.
            Assert.Equal("00000002500075", request.Substring(request.IndexOf("BSAR") + 4, 14));
            Assert.Null(Received(request));
            DaldeTraCls mq = Mq(Program.RequestQueueName, Program.ReplyQueueName);
            // A second object on other queues is created and dropped. The reply must still arrive
            // through the first object's queues.
            Mq("OTHER.REQUEST", "OTHER.REPLY");

            string reply = mq.ProcessMessage(request, "600", false);

            Assert.Equal("00000", processor.ParseRespCode(reply));
            Assert.Equal(reply, Received(request));
        }

        [Fact]
        public void Inquiry_RoundTrip_ReadsTheOriginalsStatus()
        {
            InternalFundsTransferMsgProcessorCls processor = new InternalFundsTransferMsgProcessorCls(ConnectionString, LogDir);
            string request = processor.BuildMsg("900100", "0110000001001", "0220000002002", "100", "100", "SAR", "SAR", "Unknown", "Outcome", "45");
            string inquiry = processor.BuildDoubtMsg();
            Assert.StartsWith("FTINQDBT", inquiry);
            // The inquiry ends with FTINTXFR, the 12-character rquid of the request just built,
            // BACKOFFICESETTLEMENT and 44 spaces of padding.
            Assert.EndsWith("FTINTXFR" + request.Substring(8, 12) + "BACKOFFICESETTLEMENT" + new string(' ', 44), inquiry);

            string reply = Mq(Program.RequestQueueName, Program.ReplyQueueName).ProcessMessage(inquiry, "600", true);

            Assert.Equal("PY", processor.ParseRespCodeDoubt(reply));
            Assert.Equal(reply, Received(inquiry));
        }

        [Fact]
        public void Request_WithNoReply_EndsInTheTimeoutText()
        {
            InternalFundsTransferMsgProcessorCls processor = new InternalFundsTransferMsgProcessorCls(ConnectionString, LogDir);
            string request = processor.BuildMsg("900100", "0110000001001", "0220000002002", "100", "100", "SAR", "SAR", "No", "Reply", "43");

            // Nothing serves these queues, so the get waits out its interval and fails.
            DaldeTraCls mq = Mq("NOBODY.REQUEST", "NOBODY.REPLY");
            string reply = mq.ProcessMessage(request, "600", false);

            // The timeout turns into the exception's text as the reply. The private
            // QueueManagerObj field is read by reflection to check that the queue manager was
            // disconnected afterwards. ParseRespCode maps this text to TIMEOUT, and it is stored
            // as the received message.
            Assert.Equal("MQRC_NO_MSG_AVAILABLE", reply);
            Assert.False(((MQQueueManager)typeof(DaldeTraCls).GetField("QueueManagerObj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mq)).OpenStatus);
            Assert.Equal("TIMEOUT", processor.ParseRespCode(reply));
            Assert.Equal("MQRC_NO_MSG_AVAILABLE", Received(request));
        }

        [Fact]
        public void LanneRo_PadsTheSequenceAndCutsLongMessages()
        {
            LanneRo.LanneRo db = new LanneRo.LanneRo(ConnectionString, LogDir);
            string id = "RCNS" + db.GetNextRQUIDSeq();

            Assert.Matches("^RCNS[0-9]{8}$", id);
            // A 2001-character message is stored as its first 2000 characters: 1999 x's and "y".
            Assert.True(db.InsertSentMsg(id, "20240131", "", "FUNDS_XFER", "600", new string('x', 1999) + "yz"));
            Assert.Equal(new string('x', 1999) + "y", TestDb.Scalar("SELECT msg_to_send FROM mq_msg WHERE msg_rquid = @p0", id));
            // An rquid with no row gives false.
            Assert.False(db.UpdateRcvdMsg("RCNS-NO-SUCH-ID", "reply", "00000"));
        }

        [Fact]
        public void LanneRo_LogsAFailedLoginWithoutTheConnectionString()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ft_login_" + Path.GetRandomFileName())).FullName;

            // The data source cannot be reached, so the failure is logged into the fresh folder,
            // whose only file is read below.
            new LanneRo.LanneRo("Data Source=no_such_db; User Id=u; Password=not_for_the_log;", dir).OpenConnection();

            string log = File.ReadAllText(Directory.GetFiles(dir)[0]);
            Assert.Contains("Error Code 008", log);
            Assert.DoesNotContain("not_for_the_log", log);
        }

        [Fact]
        public void Parsers_GiveAShortReplyBackWhole()
        {
            InternalFundsTransferMsgProcessorCls processor = new InternalFundsTransferMsgProcessorCls(ConnectionString, LogDir);
            string request = processor.BuildMsg("900100", "0110000001001", "0220000002002", "100", "100", "SAR", "SAR", "Short", "Reply", "44");

            // Replies too short to parse come back whole from the parsers and are stored against
            // the last built request.
            Assert.Equal("REJECTED BY HOST", processor.ParseRespCode("REJECTED BY HOST"));
            Assert.Equal("REJECTED BY HOST", Received(request));
            request = processor.BuildMsg("900100", "0110000001001", "0220000002002", "100", "100", "SAR", "SAR", "Short", "Reply", "46");
            Assert.Equal("NAK", processor.ParseRespCode("NAK"));
            Assert.Equal("NAK", Received(request));

            string inquiry = processor.BuildDoubtMsg();
            // A 200-character reply is still too short for the inquiry parser and is returned
            // whole.
            string shortInquiryReply = new string('0', 200);
            Assert.Equal(shortInquiryReply, processor.ParseRespCodeDoubt(shortInquiryReply));
            Assert.Equal(shortInquiryReply, Received(inquiry));
            inquiry = processor.BuildDoubtMsg();
            Assert.Equal("", processor.ParseRespCodeDoubt(""));
            Assert.Equal("", Received(inquiry));
        }
    }
}
