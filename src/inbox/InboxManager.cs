using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using Talrora.Social.Inbox.Ops;

namespace Talrora.Social.Inbox
{
    /// <summary>   Utility singleton class for managing Talrora's inbox. </summary>
    public static class InboxManager
    {
        /// <summary>   The cached get inbox messages request. </summary>
        private static GetInboxMessagesRequest cachedGetInboxMessagesRequest;

        /// <summary>   Creates a request to delete messages. </summary>
        /// <param name="messages"> The messages. </param>
        /// <returns>   A delete request. </returns>
        public static IAsyncTask CreateDeleteRequest(IEnumerable<InboxMessage> messages)
        {
            // Sends every ID in one request. An empty sequence gives an empty array, and a null
            // one throws ArgumentNullException from Select.
            return new DelOp(messages.Select(m => m.Id).ToArray());
        }

        /// <summary>   Gets the inbox messages. </summary>
        /// <param name="bypassCache">  True to bypass the inbox cache. </param>
        /// <returns>   The inbox messages. </returns>
        public static IGetInboxMessagesRequest GetInboxMessages(bool bypassCache = false)
        {
            // A bypass also replaces the cached request, so later callers without a bypass share
            // the newest one.
            if (bypassCache || cachedGetInboxMessagesRequest == null)
                cachedGetInboxMessagesRequest = new GetInboxMessagesRequest(false, 0, 0);

            // The shared request replays its stored result when started again. Only a bypass
            // fetches fresh data.
            return cachedGetInboxMessagesRequest;
        }
    }
}
