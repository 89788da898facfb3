using System;
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using gs;
using gs.data;
using gs.log;
using Talrora.Social.Inbox.Ops;

namespace Talrora.Social.Inbox
{
    /// <summary>   Request to retrieve messages from the player's GS Inbox. </summary>
    public class GetInboxMessagesRequest : IAsyncTask, IGetInboxMessagesRequest
    {
        /// <summary>   The logger. </summary>
        private static readonly Logger logger = LoggerFactory.GetLogger<GetInboxMessagesRequest>();

        /// <summary>   Construct a new GetInboxMessagesRequest. </summary>
        /// <param name="clear">    True if the messages should be removed from GS upon retrieval. </param>
        /// <param name="offset">   The 1-based index of the first message to fetch (affects order in which messages are fetched.) </param>
        /// <param name="max">      The maximum number of messages to fetch. </param>
        public GetInboxMessagesRequest(bool clear = false, int offset = 0, int max = 0)
        {
            // Empty handlers mean the events can be raised without a null check when nobody has
            // subscribed.
            TaskCompleted += (x) => {};
            TaskError += (x) => {};

            this.clear    = clear;
            this.offset   = offset;
            this.max      = max;
        }

        public event Action<IAsyncTask> TaskCompleted;
        public event Action<IAsyncTask> TaskError;

        public List<InboxMessage> Messages { get; private set; }
        public APIError ErrorResult        { get; private set; }

        public AsyncTaskError AsyncTaskError { get; set; }
        
        private bool  clear;
        private int   offset;
        private int   max;
        private bool  started;

        /// <summary>   Start the request. </summary>
        public void StartTask()
        {
            // Starting again replays the stored outcome instead of fetching again. While the first
            // fetch is still in flight neither result is set, so this returns quietly. Subscribers
            // are then notified when that fetch finishes.
            if (started)
            {
                if (ErrorResult != null)
                    TaskError(this);
                else if (Messages != null)
                    TaskCompleted(this);

                return;
            }
            // Set before the op starts, so a reentrant StartTask call does not issue a second
            // fetch.
            started = true;

            // Values go to ListOp unchanged. All three zero are the defaults.
            var op = new ListOp(clear, offset, max);
            op.OperationSucceeded += data => {
                // Reads the list back from LIST_MESSAGES_PATH, where InboxAdapter.List stored it.
                // Any message that fails to parse throws out of this handler.
                Messages = Data.Get<IList<object>>(data, InboxAdapter.LIST_MESSAGES_PATH)
                    .Select(x => InboxMessage.FromJson(x)).ToList();
                this.TaskCompleted(this);
            };
            op.OperationFailed += error => {
                ErrorResult = error;
                this.TaskError(this);
            };

            op.StartTask();
        }

        /// <summary>   Stop the request. </summary>
        public void StopTask()
        {
            logger.Warn("Stopping {0} will have no effect", ToString());
        }
    }
}
