using System.Collections.Generic;
using gs;
using gs.data;

namespace Talrora.Social.Inbox.Ops
{
    /// <summary>   Adapter for GS inbox functions. </summary>
    public static class InboxAdapter
    {
        /// <summary>   The path within the JSON payload returned by List where the message list should be found. </summary>
        public const string LIST_MESSAGES_PATH = "messages";

        /// <summary>   Send an inbox message. </summary>
        /// <param name="target">       Target(s) of the message. </param>
        /// <param name="type">         The type of message to send. </param>
        /// <param name="subject">      The subject of the message (can be a basic message or a JSON payload.) </param>
        /// <param name="parameters">   Options for controlling the operation. </param>
        /// <param name="success">      The success callback. </param>
        /// <param name="failure">      The failure callback. </param>
        public static void Send(object target, string type, string subject, IDictionary<string, object> parameters, System.Action<IDictionary<string, object>> success, System.Action<APIError> failure)
        {
            // A null or empty error string means success. A send returns no payload, so success
            // receives null.
            GS.Api.inbox.Send(target, type, subject, parameters, error =>
            {
                if (string.IsNullOrEmpty(error))
                    success(null);
                else
                    failure(new APIError("Failed to send inbox message: {0}", error));
            });
        }

        /// <summary>   Retrieve inbox messages from GS. </summary>
        /// <param name="clear">    True to remove messages from GS when retrieved. </param>
        /// <param name="offset">   The index of the first message to fetch (1-based.) </param>
        /// <param name="max">      The maximum number of messages to fetch. </param>
        /// <param name="success">  The success callback. </param>
        /// <param name="failure">  The failure callback. </param>
        public static void List(bool clear, int offset, int max, System.Action<IDictionary<string, object>> success, System.Action<APIError> failure)
        {
            GS.Api.inbox.List((result, error) =>
            {
                // Success is decided by a non-null result alone. The error string is used only
                // when the result is null.
                if (result != null)
                {
                    // Wraps the raw list under LIST_MESSAGES_PATH. GetInboxMessagesRequest reads
                    // it back from that path.
                    var obj = (IDictionary<string, object>) Data.Obj(LIST_MESSAGES_PATH, result);
                    success(obj);
                }
                else
                {
                    failure(new APIError("Failed to list messages: {0}", error));
                }
            }, clear, offset, max);
        }

        /// <summary>   Delete inbox message(s). </summary>
        /// <param name="ids">      Identifiers of messages to delete. </param>
        /// <param name="success">  The success callback. </param>
        /// <param name="failure">  The failure callback. </param>
        public static void Del(object ids, System.Action<IDictionary<string, object>> success, System.Action<APIError> failure)
        {
            // As with Send, an empty error string means success and the success callback gets
            // null.
            GS.Api.inbox.Del(ids, error =>
            {
                if (string.IsNullOrEmpty(error))
                    success(null);
                else
                    failure(new APIError("Failed to delete inbox message(s): {0}", error));
            });
        }
    }
}
