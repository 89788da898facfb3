/*
 * Builds the inbox list in two phases. First it fetches the inbox messages and creates one
 * inactive UI controller per message. Then it fills those controllers with sender details: player
 * senders through a contact-info request, clan senders through a clan search, and admin senders
 * immediately with the shared admin contact. The player and clan lookups run together in a task
 * group. The group finishing completes this task, and a group error turns the collected lookup
 * errors into one combined error. Dispose detaches every handler and destroys the controllers'
 * game objects, so a caller that keeps Controllers must not call Dispose until it is done with
 * them.
 */
namespace Talrora.Social {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core.AsyncTasks;
    using Core.AssetManager;
    using gs;
    using Talrora.GameStates.World.UI.Social.Inbox;
    using Talrora.Social.Inbox;

    public class InboxRenderTask : AsyncTask, IDisposable {
        public APIError ErrorResult { get; private set; }

        /// <summary>
        /// Holds the values of messageToControllerMap, one per fetched message; set once the
        /// message fetch succeeds and cleared by Dispose.
        /// </summary>
        public InboxMessageUIController[] Controllers { get; private set; }

        private IGetInboxMessagesRequest inboxMessagesRequest;

        private AsyncTaskGroup loadGroup;

        /// <summary>
        /// Filled by the player and clan lookup error handlers so that OnLoadGroupError can report
        /// every failed lookup, not just the last one.
        /// </summary>
        private List<APIError> loadErrors;

        /// <summary>
        /// Keyed by message instance; ToDictionary throws if the same message object appears twice
        /// in the fetched list.
        /// </summary>
        private IDictionary<InboxMessage, InboxMessageUIController> messageToControllerMap;

        #region Player Message Fields

        private InboxMessage[] playerMessages;

        private Contacts.ContactInfoRequest playerMessagesInfoRequest;

        #endregion

        #region Clan Message Fields

        private InboxMessage[] clanMessages;

        private Clans.Ops.SearchClanOp clanMessagesInfoRequest;

        #endregion

        #region Admin Message Fields

        private InboxMessage[] adminMessages;

        #endregion

        #region Lifecycle

        public InboxRenderTask() : base(null) {
        }

        /// <summary>
        /// Each field is nulled after its handlers are detached, so a second call finds nothing to
        /// undo; detaching keeps late callbacks from pending requests from reaching this task.
        /// </summary>
        public void Dispose() {
            if(inboxMessagesRequest != null) {
                inboxMessagesRequest.TaskCompleted -= OnInboxMessagesRequestComplete;
                inboxMessagesRequest.TaskError -= OnInboxMessagesRequestError;
                inboxMessagesRequest = null;
            }

            if(loadGroup != null) {
                loadGroup.TaskCompleted -= OnLoadGroupComplete;
                loadGroup.TaskError -= OnLoadGroupError;
                loadGroup = null;
            }

            if(playerMessagesInfoRequest != null) {
                playerMessagesInfoRequest.TaskCompleted -= OnPlayerMessagesInfoRequestComplete;
                playerMessagesInfoRequest.TaskError -= OnPlayerMessagesInfoRequestError;
                playerMessagesInfoRequest = null;
            }

            if(clanMessagesInfoRequest != null) {
                clanMessagesInfoRequest.TaskCompleted -= OnClanMessagesInfoRequestComplete;
                clanMessagesInfoRequest.TaskError -= OnClanMessagesInfoRequestError;
                clanMessagesInfoRequest = null;
            }

            if(Controllers != null) {
                // Destroyed Unity objects compare equal to null, so controllers already destroyed
                // elsewhere are skipped here.
                foreach(var controller in Controllers.Where(x => x != null)) {
                    UnityEngine.Object.Destroy(controller.gameObject);
                }
                Controllers = null;
            }
        }

        #endregion

        public override void StartTask() {
            inboxMessagesRequest = InboxManager.GetInboxMessages();
            inboxMessagesRequest.TaskCompleted += OnInboxMessagesRequestComplete;
            inboxMessagesRequest.TaskError += OnInboxMessagesRequestError;
            inboxMessagesRequest.StartTask();
        }

        private void OnInboxMessagesRequestComplete(IAsyncTask task) {
            // Handlers are removed first so this request cannot call back into the task again.
            inboxMessagesRequest.TaskCompleted -= OnInboxMessagesRequestComplete;
            inboxMessagesRequest.TaskError -= OnInboxMessagesRequestError;

            // Created before any lookup is added so the error handlers always have a list to
            // append to.
            loadErrors = new List<APIError>();

            // Every message gets a controller, including messages whose sender type is none of the
            // three handled below; those controllers stay uninitialized.
            messageToControllerMap = inboxMessagesRequest.Messages.ToDictionary(m => m, m => InstantiateInboxMessageController());
            Controllers = messageToControllerMap.Values.ToArray();

            loadGroup = new AsyncTaskGroup();
            loadGroup.TaskCompleted += OnLoadGroupComplete;
            loadGroup.TaskError += OnLoadGroupError;

            #region Player Messages

            playerMessages = inboxMessagesRequest.Messages.Where(m => m.Sender.Type == SenderType.Player).ToArray();
            if(playerMessages.Any()) {
                // Distinct means a sender is requested once however many messages they sent, e.g.
                // three messages from one player and one from another give two contacts.
                var contacts = playerMessages.Select(m => Talrora.Social.Contacts.ContactsManager.GetContactById(m.Sender.Id)).Distinct();

                playerMessagesInfoRequest = Contacts.ContactsManager.CreateGetContactInfoRequest(contacts);
                playerMessagesInfoRequest.TaskCompleted += OnPlayerMessagesInfoRequestComplete;
                playerMessagesInfoRequest.TaskError += OnPlayerMessagesInfoRequestError;
                loadGroup.AddTask(playerMessagesInfoRequest);
            }

            #endregion

            #region Clan Messages

            clanMessages = inboxMessagesRequest.Messages.Where(m => m.Sender.Type == SenderType.Clan).ToArray();
            if(clanMessages.Any()) {
                // Sender ids are passed without removing repeats; the completion handler matches
                // every message to its clan id.
                clanMessagesInfoRequest = new Clans.Ops.SearchClanOp(clanMessages.Select(m => m.Sender.Id).ToArray());
                clanMessagesInfoRequest.TaskCompleted += OnClanMessagesInfoRequestComplete;
                clanMessagesInfoRequest.TaskError += OnClanMessagesInfoRequestError;
                loadGroup.AddTask(clanMessagesInfoRequest);
            }

            #endregion

            #region Admin Messages

            adminMessages = inboxMessagesRequest.Messages.Where(m => m.Sender.Type == SenderType.Admin).ToArray();
            // Admin messages need no lookup, so their controllers are initialized right away,
            // before the group starts.
            if(adminMessages.Any()) {
                var adminContact = Contacts.ContactsManager.AdminContact;
                foreach(var adminMessage in adminMessages) {
                    messageToControllerMap[adminMessage].InitializeWithContact(adminMessage, adminContact);
                }
            }

            #endregion

            // The group contains only the player and clan lookups that had messages to resolve.
            loadGroup.StartTask();
        }

        private InboxMessageUIController InstantiateInboxMessageController() {
            var controller = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("InboxListContainer").GetComponent<InboxMessageUIController>();
            // Controllers start hidden; showing them is left to whoever takes Controllers.
            controller.gameObject.SetActive(false);
            return controller;
        }

        private void OnInboxMessagesRequestError(IAsyncTask task) {
            inboxMessagesRequest.TaskCompleted -= OnInboxMessagesRequestComplete;
            inboxMessagesRequest.TaskError -= OnInboxMessagesRequestError;

            // The task's error is the fetch request's own error, unchanged.
            ErrorResult = inboxMessagesRequest.ErrorResult;

            Error();
        }

        private void OnPlayerMessagesInfoRequestComplete(IAsyncTask task) {
            foreach(var playerMessage in playerMessages) {
                // The contact is read back by id after the info request has filled it in, so each
                // message gets the updated contact.
                messageToControllerMap[playerMessage].InitializeWithContact(playerMessage, Contacts.ContactsManager.GetContactById(playerMessage.Sender.Id));
            }
        }

        private void OnPlayerMessagesInfoRequestError(IAsyncTask task) {
            loadErrors.Add(playerMessagesInfoRequest.ErrorResult);
        }

        private void OnClanMessagesInfoRequestComplete(IAsyncTask task) {
            // Only clans the search reported as found are applied. With messages from clans A, B
            // and A and found ids {A}, both A messages are initialized and the B message keeps an
            // uninitialized controller.
            foreach(var clanId in clanMessagesInfoRequest.FoundClanIds) {
                foreach(var message in clanMessages.Where(m => m.Sender.Id == clanId)) {
                    messageToControllerMap[message].InitializeWithClan(message, clanId);
                }
            }
        }

        private void OnClanMessagesInfoRequestError(IAsyncTask task) {
            // The clan op exposes its failure as ErrorResponse rather than ErrorResult.
            loadErrors.Add(clanMessagesInfoRequest.ErrorResponse);
        }

        private void OnLoadGroupComplete(IAsyncTask task) {
            Complete();
        }

        private void OnLoadGroupError(IAsyncTask task) {
            // Puts each collected lookup error message on its own line after a fixed heading.
            ErrorResult = new APIError("Inbox load group failure; errors:\n" + string.Join("\n", loadErrors.Select(e => e.Message).ToArray()));
            Error();
        }

    }
}
