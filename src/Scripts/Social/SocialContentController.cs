/*
 * Drives the social hub's own tabs: friends, clan mates, an empty tab and the inbox. Tab clicks
 * and connection-state changes arrive through the global dispatcher. UpdateContent rebuilds only
 * when the current tab differs from the last one built, first cancelling render tasks and
 * releasing the member list. Friend and inbox rows come from asynchronous render tasks; their
 * completion handlers check that the task is still current before adding rows to the long list and
 * wiring clicks. Inbox notification counts drive the inbox tab badge. Collecting a message starts
 * its delete request, destroys the row and lowers the count.
 */
using System;
using Core;
using Core.AsyncTasks;
using Facebook.Unity;
using gs;
using gs.log;
using Talrora.Analytics;
using Talrora.GameStates.World.UI.Social.Friends;
using Talrora.GameStates.World.UI.Social.Inbox;
using Talrora.Managers;
using Talrora.Social.Clans;
using Talrora.Social.Contacts;
using Talrora.Social.Inbox;
using Talrora.Social.UI;
using Talrora.UI.State;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.Social
{
    public class SocialContentController : IEventHandler, ISocialContentController, ISocialNotificationListener
    {
        #region Constants

        /// <summary>
        /// Tab indices as reported by the hub's tab container; UpdateForTab and the badge call use
        /// them.
        /// </summary>
        public const int FRIENDS_TAB      = 0;
        public const int CLAN_MATES_TAB   = 1;
        public const int NOTHING_TAB      = 2;
        public const int INBOX_TAB        = 3;

        // Localization keys
        private const string INBOX_MESSAGES_FAILURE_LOC_KEY = "inbox-messages-failure";
        private const string FRIENDS_FETCH_FAILURE_LOC_KEY = "friends-fetch-failure";

        #endregion

        #region Members

        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<SocialContentController>();

        private SocialHubVH socialHub;
        private ClanMemberList clanMemberList;
        private FriendsRenderTask currentFriendsRenderTask;
        private InboxRenderTask currentInboxRenderTask;

        /// <summary>
        /// Index of the tab built last. The value -1 matches no tab, so the next UpdateContent
        /// rebuilds; HandleEvent resets it to force a rebuild of the same tab.
        /// </summary>
        private int lastUpdatedTab = -1;
        #endregion

        /// <summary>
        /// A new array is returned on each read. The two ids equal the ASSET_ID constants of
        /// InboxMessageUIController and FriendEntryUIController.
        /// </summary>
        public static string[] AssetIds { get { return new string[2] { "InboxListContainer", "FriendsListInsertContainer" }; } }

        #region Init & Update

        #region ISocialContentController implementation

        /// <summary>
        /// Registers for inbox notifications so OnNotificationUpdate can set the inbox badge;
        /// DisposeContent removes each registration.
        /// </summary>
        public void InitContent(SocialHubVH vh)
        {
            socialHub = vh;
            GlobalEventDispatcher.Subscribe("SOCIAL_TAB_CLICKED", this);
            GlobalEventDispatcher.Subscribe("SOCIAL_CONNECTED_STATE_CHANGED", this);
            SocialNotificationCenter.Instance.Register(SocialNotificationType.Inbox, this);
        }

        public void DisposeContent()
        {
            if (clanMemberList != null)
            {
                clanMemberList.Dispose();
                clanMemberList = null;
            }

            DisposeTasks();

            SocialNotificationCenter.Instance.Deregister(SocialNotificationType.Inbox, this);
            GlobalEventDispatcher.Unsubscribe("SOCIAL_CONNECTED_STATE_CHANGED", this);
            GlobalEventDispatcher.Unsubscribe("SOCIAL_TAB_CLICKED", this);
            socialHub = null;
        }

        public void UpdateContent()
        {
            //-----------------------------------------------
            // If the tab has changed, update in its entirety.
            //-----------------------------------------------

            if(socialHub.TabContainer.CurrentTab != lastUpdatedTab)
            {
                // Example: on the friends tab (0) with lastUpdatedTab already 0, a second call
                // does nothing. After a switch to the inbox tab (3), lastUpdatedTab becomes 3, the
                // friends task is cancelled and the inbox is built. The clan tab is enabled only
                // when the clan feature is unlocked. The make-friends and Facebook widgets start
                // hidden, and the friends tab turns them on as needed.
                lastUpdatedTab = socialHub.TabContainer.CurrentTab;
                // Cancelling the old tab's tasks first keeps their late results out of the new
                // tab's list.
                DisposeTasks();
                if (clanMemberList != null)
                {
                    clanMemberList.Dispose();
                    clanMemberList = null;
                }
                socialHub.HideAllContent();
                socialHub.SetClanTabActive(ClientClanManager.ClanFeatureUnlocked);
                socialHub.SetMakeFriendsActive(false);
                socialHub.SetFacebookWidgetActive(false);
                 // make sure we update the content properly
                UpdateForTab(lastUpdatedTab);

            }
        }

        public void Update()
        {

        }

        #endregion

        #endregion

        public void UpdateForTab(int tabIndex)
        {
            switch (tabIndex)
            {
                // The Facebook widget shows only while the player is not logged in to Facebook. A
                // new friends render task starts on each rebuild, and its rows are added in
                // OnFriendsRenderTaskComplete.
                case FRIENDS_TAB:
                    socialHub.SetFacebookWidgetActive(!FB.IsLoggedIn);
                    currentFriendsRenderTask = new FriendsRenderTask();
                    currentFriendsRenderTask.TaskCompleted += OnFriendsRenderTaskComplete;
                    currentFriendsRenderTask.TaskError += OnFriendsRenderTaskError;
                    currentFriendsRenderTask.StartTask();

                    break;
                case CLAN_MATES_TAB:
                    // Without a current clan, the tab stays empty after the earlier
                    // HideAllContent.
                    if (gs.GS.Api.ClanManager.currentClan == null)
                        return;
                    if(clanMemberList == null)
                    {
                        clanMemberList = new ClanMemberList();
                        clanMemberList.Init(gs.GS.Api.ClanManager.currentClan, socialHub, socialHub.LongList);
                    }
                    clanMemberList.UpdateView();
                break;

                case NOTHING_TAB:
                    //--------------------
                    // Do nothing for now.
                    //--------------------
                    break;

                case INBOX_TAB:
                    currentInboxRenderTask = new InboxRenderTask();
                    currentInboxRenderTask.TaskCompleted += OnInboxRenderTaskComplete;
                    currentInboxRenderTask.TaskError += OnInboxRenderTaskError;
                    currentInboxRenderTask.StartTask();
                    break;
            }
        }

        #region IEventHandler implementation

        /// <summary>
        /// Every dispatched event, tab clicks included, reaches UpdateContent. A connection change
        /// also resets lastUpdatedTab, so the same tab is rebuilt instead of skipped.
        /// </summary>
        public void HandleEvent(string eventType, object eventData)
        {
            //--------------------------------------------------
            // If the player attempts to connect to a social
            // network and all of the social services become
            // uninitialized, redo the social content.
            //--------------------------------------------------

            if (eventType == "SOCIAL_CONNECTED_STATE_CHANGED")
            {
                lastUpdatedTab = -1;
            }
            
            UpdateContent();
        }

        #endregion

        #region ISocialNotificationListener implementation

        /// <summary>
        /// Only inbox notifications set a badge; other types are ignored.
        /// </summary>
        public void OnNotificationUpdate(SocialNotificationType type, int value)
        {
            switch(type)
            {
                case SocialNotificationType.Inbox:
                {
                    socialHub.TabContainer.SetTabBadge(SocialContentController.INBOX_TAB, value);
                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Handlers are removed before Dispose, so a disposed task no longer calls back into this
        /// controller.
        /// </summary>
        private void DisposeTasks()
        {
            if (currentFriendsRenderTask != null)
            {
                currentFriendsRenderTask.TaskCompleted -= OnFriendsRenderTaskComplete;
                currentFriendsRenderTask.TaskError -= OnFriendsRenderTaskError;
                currentFriendsRenderTask.Dispose();
                currentFriendsRenderTask = null;
            }

            if (currentInboxRenderTask != null)
            {
                currentInboxRenderTask.TaskCompleted -= OnInboxRenderTaskComplete;
                currentInboxRenderTask.TaskError -= OnInboxRenderTaskError;
                currentInboxRenderTask.Dispose();
                currentInboxRenderTask = null;
            }
        }

        private void OnFriendsRenderTaskComplete(IAsyncTask task)
        {
            // Results from a task that is no longer the current one are ignored.
            if (currentFriendsRenderTask == task)
            {
                // With zero friends, the make-friends prompt shows instead of a list. Otherwise
                // each row gets a visit handler and is added to the long list, which is activated
                // and laid out once, after all rows are in.
                if (currentFriendsRenderTask.Controllers.Length == 0)
                {
                    socialHub.SetMakeFriendsActive(true);
                }
                else
                {
                    socialHub.SetMakeFriendsActive(false);
                    foreach (FriendEntryUIController controller in currentFriendsRenderTask.Controllers)
                    {
                        controller.VisitClicked += OnFriendEntryVisitClicked;
                        socialHub.AddToList(controller.transform, socialHub.LongList, false);
                    }
                    socialHub.SetActiveList(socialHub.LongList);
                    socialHub.LongList.Reposition();
                }
            }
        }

        private void OnFriendsRenderTaskError(IAsyncTask task)
        {
            if (currentFriendsRenderTask == task)
            {
                logger.Error(currentFriendsRenderTask.ErrorResult.Message);

                ShowError(LocalizationUtils.Get(FRIENDS_FETCH_FAILURE_LOC_KEY));
            }
        }

        private void OnFriendEntryVisitClicked(object sender, FriendEntryUIController.VisitClickedEventArgs e)
        {
            socialHub.OnVisitPlayerClicked(e.Contact.UserId);
        }

        private void OnInboxRenderTaskComplete(IAsyncTask task)
        {
            if (currentInboxRenderTask == task)
            {
                // Each row's action and visit clicks are wired, and the row is activated and
                // added. The list is activated and repositioned once, after the loop.
                foreach (var controller in currentInboxRenderTask.Controllers)
                {
                    controller.ActionClicked += OnInboxMessageActionClicked;
                    controller.VisitClicked += OnInboxMessageVisitClicked;

                    controller.gameObject.SetActive(true);
                    socialHub.AddToList(controller.transform, socialHub.LongList, false);
                }

                socialHub.SetActiveList(socialHub.LongList);
                socialHub.LongList.Reposition();
            }
        }

        private void OnInboxRenderTaskError(IAsyncTask task)
        {
            if (currentInboxRenderTask == task)
            {
                logger.Error(currentInboxRenderTask.ErrorResult.Message);

                ShowError(LocalizationUtils.Get(INBOX_MESSAGES_FAILURE_LOC_KEY));
            }
        }

        private void OnInboxMessageActionClicked(object sender, EventArgs e)
        {
            // The sender is the row that raised ActionClicked. The delete request is started
            // without waiting for its result, the row is destroyed, and the list is flagged to
            // reposition.
            var controller = (InboxMessageUIController)sender;
            var deleteRequest = controller.Message.CreateDeleteRequest();
            deleteRequest.StartTask();

            // message was collected, remove it from the short list
            UnityEngine.Object.Destroy(controller.gameObject);
            socialHub.LongList.repositionNow = true;

            // The inbox count is read and written back one lower; for example, 4 becomes 3.
            int count = SocialNotificationCenter.Instance.GetNotificationCount(SocialNotificationType.Inbox);
            --count;
            SocialNotificationCenter.Instance.SetNotificationCount(SocialNotificationType.Inbox, count);
        }

        private void OnInboxMessageVisitClicked(object sender, InboxMessageUIController.VisitClickedEventArgs e)
        {
            socialHub.OnVisitPlayerClicked(e.Contact.UserId);
        }

        /// <summary>
        /// Errors use a one-button generic popup with the localized oh-no title.
        /// </summary>
        private void ShowError(string message)
        {
            PopupManager.Queue.Push("generic",
                                    null,
                                    null,
                                    new PropertyContainer(
                                        "numButtons", 1,
                                        "titleText", LocalizationUtils.Get("oh-no"),
                                        "bodyText", message,
                                        "button1Text", LocalizationUtils.Get("ok")
                                        ));
        }
    }
}
