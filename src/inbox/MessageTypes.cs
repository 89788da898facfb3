using System.Collections.Generic;

namespace Talrora.Social.Inbox
{
    /// <summary>   The different types of messages that can come in from the server side. </summary>
    public static class MessageTypes
    {
        /// <summary>   A message sent by another user. </summary>
        public const string P2P_MESSAGE = "p2pMessage";
        /// <summary>   A gift sent by another user. </summary>
        public const string GIFT = "gift";
        /// <summary>   A message sent by an administrator. </summary>
        public const string ADMIN_MESSAGE = "adminMessage";
        /// <summary>   A gift sent by an administrator. </summary>
        public const string ADMIN_GIFT = "adminGift";
        /// <summary>   A message indicating that a user's clan request was approved. </summary>
        public const string CLAN_ACCEPTED = "clanAccepted";

        /// <summary>   Type of the sender for each message. </summary>
        private static readonly Dictionary<string, SenderType> SENDER_TYPE_MAP = new Dictionary<string, SenderType>()
        {
            { P2P_MESSAGE , SenderType.Player },
            { GIFT        , SenderType.Player },
            { ADMIN_MESSAGE, SenderType.Admin },
            { ADMIN_GIFT  , SenderType.Admin },
            { CLAN_ACCEPTED, SenderType.Clan }
        };

        /// <summary>   Gets the sender type for message type. </summary>
        /// <param name="messageType">  Type of the message. </param>
        /// <returns>   The sender type for message type. </returns>
        public static SenderType GetSenderTypeForMessageType(string messageType)
        {
            // Types not in the map give Unknown. A null messageType makes ContainsKey throw
            // ArgumentNullException. A new message type needs an entry here, or clan sends reject
            // it and Sender reads the wrong ID path.
            return SENDER_TYPE_MAP.ContainsKey(messageType) ? SENDER_TYPE_MAP[messageType] : SenderType.Unknown;
        }
    }
}
