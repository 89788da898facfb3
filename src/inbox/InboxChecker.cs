using Core;
using Core.AsyncTasks;
using gs;
using gs.log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrora.Social.Inbox
{
    /// <summary>   Controller for periodically polling the player's inbox for new messages. </summary>
    public class InboxChecker : IDisposable
    {
        /// <summary>   A logger. </summary>
        private static readonly  gs.log.Logger logger              = LoggerFactory.GetLogger<InboxChecker>();
        
        /// <summary>   The default delay between inbox checks (30 seconds.) </summary>
        public const float DEFAULT_REPEAT_DELAY           = 30f;

        /// <summary>
        /// Seconds between the end of one fetch and the start of the next. Default is 30.
        /// </summary>
        private float repeatDelay;
        private IGetInboxMessagesRequest request;
        /// <summary>
        /// IDs from the last fetch that brought something new. It starts empty, so the first fetch
        /// reports every message as new.
        /// </summary>
        private string[] knownIds = new string[0];

        /// <summary>   Event queued when new inbox messages are fetched. </summary>
        public event EventHandler<NewMessagesFetchedEventArgs> NewMessagesFetched = (a, b) => {};

        /// <summary>   Event queued when there is an error fetching inbox messages. </summary>
        public event EventHandler<FetchErrorEventArgs> FetchError = (a, b) => {};

        /// <summary>   Construct a new InboxChecker. </summary>
        /// <param name="repeatDelay">  [optional] The delay between inbox fetches. </param>
        public InboxChecker(float repeatDelay = DEFAULT_REPEAT_DELAY)
        {
            this.repeatDelay = repeatDelay;
        }

        /// <summary>   Cancel inbox checks. </summary>
        public void Dispose()
        {
            Cancel();
        }

        /// <summary>   Begin inbox checks. </summary>
        public void Begin()
        {
            // Cancelling first means repeated Begin calls never stack timers or handlers. The
            // first fetch starts at once, with no delay.
            Cancel();
            OnTimer();
        }

        /// <summary>   Cancel inbox checks. </summary>
        public void Cancel()
        {
            // A request already in flight still finishes. Because its handlers are removed, it
            // neither raises events nor schedules another check.
            DelayedCallController.CancelCall(OnTimer);
            if (request != null)
            {
                UnsubscribeRequest(request);
                request = null;
            }
        }

        /// <summary>   Handle the timer, perform a new fetch of inbox messages. </summary>
        private void OnTimer()
        {
            logger.Info("Checking inbox messages");
            // Passing true bypasses the cached request, which would only replay its old result.
            // The request does not clear messages on GS, so each poll returns the whole inbox, and
            // new ones are found by ID.
            request = InboxManager.GetInboxMessages(true);
            request.TaskCompleted += OnFetchSuccess;
            request.TaskError     += OnFetchFailure;
            request.StartTask();
        }

        /// <summary>   Handles a successful inbox fetch. </summary>
        /// <param name="task"> The task. </param>
        private void OnFetchSuccess(IAsyncTask task)
        {
            // Handlers are removed before anything else, so a later replay of the same request
            // cannot trigger this check a second time.
            UnsubscribeRequest(task);
            var request            = (IGetInboxMessagesRequest) task;
            // A missing list counts as an empty inbox.
            List<InboxMessage> allMessages = request.Messages ?? new List<InboxMessage>();
            InboxMessage[] newMessages = allMessages.Where(msg => !knownIds.Contains(msg.Id)).ToArray();
            logger.Info("Inbox check done; new: {0}, all: {1}", newMessages.Length, allMessages.Count);

            if (newMessages.Any())
            {
                // knownIds is replaced only when something new arrived. A fetch with no new IDs
                // leaves the previous set in place.
                knownIds = allMessages.Select(msg => msg.Id).ToArray();
                NewMessagesFetched(this, new NewMessagesFetchedEventArgs(newMessages, allMessages.ToArray()));
            }

            // Rescheduled after every fetch, so checks never overlap and the delay runs from
            // completion.
            DelayedCallController.DelayCall(repeatDelay, OnTimer, false);
        }

        /// <summary>   Handles a failed inbox fetch. </summary>
        /// <param name="task"> The task. </param>
        private void OnFetchFailure(IAsyncTask task)
        {
            var request = (IGetInboxMessagesRequest) task;
            var error = request.ErrorResult;
            logger.Error("Inbox fetch failure: {0}", error);
            UnsubscribeRequest(task);
            FetchError(this, new FetchErrorEventArgs(error));
            // A failure schedules the next check too, so polling continues through errors.
            DelayedCallController.DelayCall(repeatDelay, OnTimer, false);
        }

        /// <summary>   Unsubscribe the task interface. </summary>
        /// <param name="task"> The task. </param>
        private void UnsubscribeRequest(IAsyncTask task)
        {
            task.TaskCompleted -= OnFetchSuccess;
            task.TaskError     -= OnFetchFailure;
        }

        /// <summary>   Event arguments for the NewMessagesFetched event. </summary>
        public class NewMessagesFetchedEventArgs : EventArgs
        {
            /// <summary>   Construct a new NewMessagesFetchedEventArgs. </summary>
            /// <param name="newMessages">  An array of new messages since the last inbox check. </param>
            /// <param name="allMessages">  An array of all messages currently in the player's inbox. </param>
            public NewMessagesFetchedEventArgs(InboxMessage[] newMessages, InboxMessage[] allMessages)
            {
                NewMessages = newMessages;
                AllMessages = allMessages;
            }

            /// <summary>   Gets an array of new messages since the last inbox check. </summary>
            /// <value> An array of new messages since the last inbox check. </value>
            public InboxMessage[] NewMessages { get; private set; }

            /// <summary>   Gets an array of all messages currently in the player's inbox. </summary>
            /// <value> An array of all messages currently in the player's inbox. </value>
            public InboxMessage[] AllMessages { get; private set; }
        }

        /// <summary>   Event arguments describing an inbox fetch error event. </summary>
        public class FetchErrorEventArgs : EventArgs
        {
            /// <summary>   Construct a new FetchErrorEventArgs. </summary>
            /// <param name="error">    The error. </param>
            public FetchErrorEventArgs(APIError error)
            {
                Error = error;
            }

            /// <summary>   Gets the error. </summary>
            /// <value> The error. </value>
            public APIError Error { get; private set; }
        }
    }
}
