using System;
using gs.data;

namespace Talrora.Social.Inbox
{
    /// <summary>   An inbox message sender. </summary>
    public struct Sender
    {
        /// <summary>   The path within a message meta-data where a clan message can indicate the clan ID. </summary>
        public const string CLAN_ID_DATA_PATH = "clanId";
        
        /// <summary>   The path within a message where the sender type can be found. </summary>
        private const string TYPE_PATH         = "type";
        /// <summary>   The path within a message where the clan ID can be found. </summary>
        private const string CLAN_ID_FULL_PATH = "data.clanId";
        /// <summary>   The path within a message where the originating user's ID can be found. </summary>
        private const string FROM_ID_PATH      = "fromId";

        /// <summary>   Construct a new Sender instance. </summary>
        /// <param name="type"> The type. </param>
        /// <param name="id">   The identifier. </param>
        public Sender(SenderType type, string id)
        {
            Type = type;
            Id = id;
        }

        /// <summary>   Gets the type of sender. </summary>
        /// <value> The type. </value>
        public SenderType Type { get; private set; }

        /// <summary>   Gets the unique ID of the sender. </summary>
        /// <value> The identifier. </value>
        public string Id { get; private set; }

        public static Sender FromJson(object json)
        {
            try
            {
                // "type" holds the message type. It is mapped to a sender type through
                // MessageTypes.
                var obj    = Data.As(json);
                var type   = MessageTypes.GetSenderTypeForMessageType(Data.Get<string>(obj, TYPE_PATH));
                // Clan senders are identified by the clan ID nested in the message data. All other
                // senders use fromId, including Unknown types.
                var sender = type == SenderType.Clan ? Data.Get<string>(obj, CLAN_ID_FULL_PATH) : Data.Get<string>(obj, FROM_ID_PATH);
                return new Sender()
                {
                    Type = type,
                    Id   = sender
                };
            }
            catch (Exception e)
            {
                // Missing or mistyped fields, and a null type, surface as ArgumentException with
                // the cause attached.
                throw new ArgumentException("Invalid JSON", "json", e);
            }
        }
    }
}
