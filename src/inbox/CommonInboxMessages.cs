using System;
using Core.AsyncTasks;
using gs;
using gs.data;
using Talrora.Social.Inbox.Ops;

namespace Talrora.Social.Inbox
{
    /// <summary>   Common inbox messages. </summary>
    public static class CommonInboxMessages
    {
        /// <summary>   Creates a request to send a gift. </summary>
        /// <param name="recipient">    The recipient. </param>
        /// <param name="message">      The message. </param>
        /// <param name="gift">         The gift. </param>
        /// <returns>   A send request. </returns>
        public static IAsyncTask CreateSendGiftRequest(string recipient, string message, Gift gift)
        {
            // Rejects both null and the empty string, using ArgumentNullException for either case.
            if (string.IsNullOrEmpty(recipient))
                throw new ArgumentNullException("recipient");

            // Wraps the recipient in a one-element array. The array overload then sends it back
            // out as a plain string.
            return CreateSendGiftRequest(new[] { recipient }, message, gift);
        }

        /// <summary>   Creates a request to send a gift. </summary>
        /// <param name="recipients">   The recipients. </param>
        /// <param name="message">      The message. </param>
        /// <param name="gift">         The gift. </param>
        /// <returns>   A send request. </returns>
        public static IAsyncTask CreateSendGiftRequest(string[] recipients, string message, Gift gift)
        {
            // An empty array is rejected like a null one. Individual elements are not checked.
            if (recipients == null || recipients.Length == 0)
                throw new ArgumentNullException("recipients");

            if (gift == null)
                throw new ArgumentNullException("gift");

            // A single recipient is passed as a string and several as an array, because the send
            // target accepts either form.
            return recipients.Length == 1
                ? new SendOp(recipients[0], MessageTypes.GIFT, message, gift.ToJson())
                : new SendOp(recipients, MessageTypes.GIFT, message, gift.ToJson());
        }

        /// <summary>   Creates a request to send a message from the user's clan. </summary>
        /// <param name="recipient">    The recipient. </param>
        /// <param name="messageType">  Type of the message. </param>
        /// <param name="message">      The message. </param>
        /// <returns>   A send request. </returns>
        public static IAsyncTask CreateClanMessageRequest(string recipient, string messageType, string message)
        {
            if (string.IsNullOrEmpty(recipient))
                throw new ArgumentNullException("recipient");

            return CreateClanMessageRequest(new[] { recipient }, messageType, message);
        }

        /// <summary>   Creates a request to send a message from the user's clan. </summary>
        /// <param name="recipients">   The recipients. </param>
        /// <param name="messageType">  Type of the message. </param>
        /// <param name="message">      The message. </param>
        /// <returns>   A send request. </returns>
        public static IAsyncTask CreateClanMessageRequest(string[] recipients, string messageType, string message)
        {
            if (recipients == null || recipients.Length == 0)
                throw new ArgumentNullException("recipients");

            if (string.IsNullOrEmpty(messageType))
                throw new ArgumentNullException("messageType");

            // Only types that MessageTypes maps to SenderType.Clan pass this check. Unknown types
            // map to Unknown and are rejected.
            if (MessageTypes.GetSenderTypeForMessageType(messageType) != SenderType.Clan)
            {
                throw new ArgumentException(string.Format(
                    "Message type {0} is not a valid type for a message dispatched by a clan", messageType));
            }

            // Membership is checked and the clan ID captured when the request is created, not when
            // it is sent.
            if (GS.Api.ClanManager.currentClan == null)
                throw new InvalidOperationException("Cannot send a message from this user's clan when they do not belong to a clan");

            // Written under "clanId". Sender.FromJson reads clan senders back from "data.clanId".
            var data = Data.Obj("clanId", GS.Api.ClanManager.currentClan.id);

            return recipients.Length == 1
                ? new SendOp(recipients[0], messageType, message, data)
                : new SendOp(recipients, messageType, message, data);
        }
    }
}
