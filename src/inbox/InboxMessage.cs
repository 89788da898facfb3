using System;
using Core;
using Core.AsyncTasks;
using gs;
using gs.data;
using Talrora.Social.Inbox.Ops;

namespace Talrora.Social.Inbox
{
    /// <summary>   An inbox message. </summary>
    public class InboxMessage
    {
        /// <summary>   The path within a message where the ID can be found. </summary>
        private const string ID_PATH          = "id";
        /// <summary>   The path within a message where the subject (message body) can be found. </summary>
        private const string MESSAGE_PATH     = "subject";
        /// <summary>   The path within a message where the timestamp (UTC MS) can be found. </summary>
        private const string TIMESTAMP_PATH   = "timestamp";
        /// <summary>   The path within a message where additional gift data can be found. </summary>
        private const string GIFT_ROOT_PATH   = "data";

        /// <summary>   Gets the identifier. </summary>
        /// <value> The identifier. </value>
        public string   Id { get; private set; }

        /// <summary>   Gets the sender. </summary>
        /// <value> The sender. </value>
        public Sender   Sender { get; private set; }

        /// <summary>   Gets the message. </summary>
        /// <value> The message. </value>
        public string   Message { get; private set; }

        /// <summary>   Gets the sent time UTC. </summary>
        /// <value> The sent time UTC. </value>
        public DateTime SentTimeUtc { get; private set; }

        /// <summary>   Gets the gift. </summary>
        /// <value> The gift. </value>
        public Gift     Gift { get; private set; }

        /// <summary>
        /// Any missing or mistyped required field is rethrown as ArgumentException. "data" is
        /// optional, and Gift stays null unless all three gift keys are present.
        /// </summary>
        public static InboxMessage FromJson(object json)
        {
            try
            {
                return new InboxMessage()
                {
                    Id          = Data.Get<string>(json, ID_PATH),
                    Sender      = Sender.FromJson(json),
                    Message     = Data.Get<string>(json, MESSAGE_PATH),
                    SentTimeUtc = DateUtils.FromTimestampMS(Data.Get<long>(json, TIMESTAMP_PATH)),
                    Gift        = Gift.FromJson(Data.Opt<object>(json, GIFT_ROOT_PATH, null))
                };
            }
            catch (Exception e)
            {
                throw new ArgumentException("Invalid JSON", "json", e);
            }
        }
        
        /// <summary>
        /// Deletes only this message, by its Id.
        /// </summary>
        public IAsyncTask CreateDeleteRequest()
        {
            return new DelOp(Id);
        }
    }
}
