// Stand-in for IBM MQ's .NET client (IBM.WMQ): neither the client package nor a queue manager can
// be had here. It does the queue work in memory, in this process: each queue manager name holds its
// named queues, and a Get waits for the message that matches the ids asked for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace IBM.WMQ
{
    /// <summary>
    /// Put always writes a new MessageId here and ignores the put options; IBM MQ keeps a non-zero
    /// MessageId that the caller set unless the options ask for a new one.
    /// </summary>
    public static class MQC
    {
        public const string HOST_NAME_PROPERTY = "hostname";
        public const string PORT_PROPERTY = "port";
        public const string CHANNEL_PROPERTY = "channel";
        public const string USER_ID_PROPERTY = "userID";
        public const string PASSWORD_PROPERTY = "password";
        public const string MQFMT_NONE = "        ";
        public const int MQOO_INPUT_AS_Q_DEF = 1;
        public const int MQOO_OUTPUT = 16;
        public const int MQMT_REQUEST = 1;
        public const int MQRO_NONE = 0;
        public const int MQPMO_NO_SYNCPOINT = 4;
        public const int MQGMO_WAIT = 1;
        public const int MQGMO_NO_SYNCPOINT = 4;
        public const int MQMO_MATCH_MSG_ID = 1;
        public const int MQMO_MATCH_CORREL_ID = 2;
        public const int MQCC_FAILED = 2;
        public const int MQRC_NO_MSG_AVAILABLE = 2033;
    }

    public class MQException : Exception
    {
        public MQException(int completionCode, int reason)
            : base(reason == MQC.MQRC_NO_MSG_AVAILABLE ? "MQRC_NO_MSG_AVAILABLE" : "MQRC " + reason)
        {
            CompCode = completionCode;
            Reason = reason;
        }

        public int CompCode { get; private set; }
        public int CompletionCode { get { return CompCode; } }
        public int Reason { get; private set; }
    }

    public class MQMessage
    {
        private StringBuilder text = new StringBuilder();
        private int readPosition;

        public MQMessage()
        {
            MessageId = new byte[24];
            CorrelationId = new byte[24];
        }

        public byte[] MessageId { get; set; }
        public byte[] CorrelationId { get; set; }
        public string Format { get; set; }
        public int CharacterSet { get; set; }
        public int Encoding { get; set; }
        public int MessageType { get; set; }
        public int Report { get; set; }
        public string ReplyToQueueName { get; set; }
        public string ReplyToQueueManagerName { get; set; }

        public int MessageLength
        {
            get { return text.Length; }
        }

        public void WriteString(string value)
        {
            text.Append(value);
        }

        public string ReadString(int length)
        {
            string value = text.ToString(readPosition, length);
            readPosition += length;
            return value;
        }

        internal MQMessage Copy()
        {
            MQMessage copy = (MQMessage)MemberwiseClone();
            copy.text = new StringBuilder(text.ToString());
            copy.readPosition = 0;
            return copy;
        }

        // The message taken off a queue is the queue's own copy, made at Put, so it is taken over as it is.
        internal void Fill(MQMessage from)
        {
            MessageId = from.MessageId;
            CorrelationId = from.CorrelationId;
            Format = from.Format;
            CharacterSet = from.CharacterSet;
            Encoding = from.Encoding;
            MessageType = from.MessageType;
            Report = from.Report;
            ReplyToQueueName = from.ReplyToQueueName;
            ReplyToQueueManagerName = from.ReplyToQueueManagerName;
            text = from.text;
            readPosition = 0;
        }
    }

    public class MQPutMessageOptions
    {
        public int Options { get; set; }
    }

    public class MQGetMessageOptions
    {
        public int Options { get; set; }
        public int WaitInterval { get; set; }
        public int MatchOptions { get; set; }
    }

    public class MQQueue
    {
        private readonly List<MQMessage> messages;

        internal MQQueue(List<MQMessage> queueMessages)
        {
            messages = queueMessages;
            OpenStatus = true;
        }

        public bool OpenStatus { get; private set; }

        public void Put(MQMessage message, MQPutMessageOptions options)
        {
            message.MessageId = new byte[24];
            Guid.NewGuid().ToByteArray().CopyTo(message.MessageId, 0);
            lock (messages)
            {
                messages.Add(message.Copy());
                Monitor.PulseAll(messages);
            }
        }

        public void Get(MQMessage message, MQGetMessageOptions options)
        {
            // A negative WaitInterval makes a deadline that has already passed, so the get fails
            // at once; IBM MQ waits without limit for MQWI_UNLIMITED (-1).
            DateTime deadline = DateTime.UtcNow.AddMilliseconds((options.Options & MQC.MQGMO_WAIT) != 0 ? options.WaitInterval : 0);
            lock (messages)
            {
                while (true)
                {
                    // MatchOptions is ignored here and every non-zero id is matched; IBM MQ
                    // matches an id only when its MQMO flag is set.
                    MQMessage found = messages.Find(m => Matches(message.MessageId, m.MessageId) && Matches(message.CorrelationId, m.CorrelationId));
                    if (found != null)
                    {
                        messages.Remove(found);
                        message.Fill(found);
                        return;
                    }
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_NO_MSG_AVAILABLE);
                    Monitor.Wait(messages, left);
                }
            }
        }

        // An all-zero id asks for any message.
        private static bool Matches(byte[] wanted, byte[] actual)
        {
            return Array.TrueForAll(wanted, b => b == 0) || ((IStructuralEquatable)wanted).Equals(actual, StructuralComparisons.StructuralEqualityComparer);
        }

        public void Close()
        {
            OpenStatus = false;
        }
    }

    public class MQQueueManager
    {
        private static readonly Dictionary<string, Dictionary<string, List<MQMessage>>> managers = new Dictionary<string, Dictionary<string, List<MQMessage>>>();
        private readonly Dictionary<string, List<MQMessage>> queues;

        public MQQueueManager(string queueManagerName, Hashtable properties)
        {
            lock (managers)
            {
                // The connection properties are ignored and no server is contacted, unlike IBM MQ,
                // which connects with the host, port and channel they give.
                if (!managers.TryGetValue(queueManagerName, out queues))
                    managers[queueManagerName] = queues = new Dictionary<string, List<MQMessage>>();
            }
            OpenStatus = true;
        }

        public bool OpenStatus { get; private set; }

        public MQQueue AccessQueue(string queueName, int openOptions)
        {
            lock (queues)
            {
                List<MQMessage> messages;
                // A queue name that is not known makes a new empty queue here; IBM MQ fails the
                // open with an MQException.
                if (!queues.TryGetValue(queueName, out messages))
                    queues[queueName] = messages = new List<MQMessage>();
                return new MQQueue(messages);
            }
        }

        public void Disconnect()
        {
            OpenStatus = false;
        }
    }
}
