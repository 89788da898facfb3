/*
 * Implements the social menu, with tabs for friends, clan mates, help and inbox plus a Facebook
 * connect inset. Show subscribes to the tab-clicked event and inbox notifications before
 * initializing the tab container. That initialization selects a tab, and the resulting event
 * reaches HandleEvent, which swaps in the matching content controller. Hide undoes both
 * subscriptions and disposes the tab container. Update forwards each frame to the current content
 * controller, and inbox notification counts become the inbox tab's badge.
 */
using UnityEngine;
using System;
using Core.AsyncTasks;
using Talrora.UI;
using gs.log;
using System.Collections.Generic;
using Talrora.Social.Facebook;
using Talrora.Analytics;
using Talrora.Social.Clans;

namespace Talrora.Social
{
    public class SocialVH : BaseMenu, Core.IEventHandler, ISocialNotificationListener {
        public const string ASSET_ID = "SocialHubContainerSmall";

        /// <summary>
        /// These constants index both the tab container's list and uiControllers, so all three
        /// orderings must agree.
        /// </summary>
        public const int FRIENDS_TAB = 0;
        public const int CLAN_MATES_TAB = 1;
        public const int HELP_TAB = 2;
        public const int INBOX_TAB = 3;
        
        [Header("Social")]
        [SerializeField] private SocialHubTabContainer tabContainer;
        [SerializeField] private FriendsListVH friendsList;
        [SerializeField] private ClanMemberListVH clanMemberList;
        [SerializeField] private InboxVH inbox;
        [SerializeField] private FacebookInsert facebookInset;

        public static gs.log.Logger logger = gs.LoggerFactory.GetLogger<SocialVH>();

        private ISocialUC currentUIController;

        /// <summary>
        /// Position in this array is the tab index. HELP_TAB has no controller, so selecting it
        /// hides the previous controller and only logs an error.
        /// </summary>
        public ISocialUC[] uiControllers = new ISocialUC[] {
            new FriendsListUC(),        //FRIENDS_TAB
            new ClanMemberListUC(),     //CLAN_MATES_TAB
            null,                       //HELP_TAB
            new InboxListUC()           //INBOX_TAB
        };


        #region Getters

        public SocialHubTabContainer TabContainer => tabContainer;
        public FriendsListVH FriendsList => friendsList;
        public ClanMemberListVH ClanMemberList => clanMemberList;
        public InboxVH Inbox => inbox;

        #endregion


        #region Lifecycle
        public override void Init(Action onClosedCallback)
        {
            base.Init(onClosedCallback);
            // Hiding at init also deregisters, unsubscribes and disposes the tab container, so the
            // first Show starts from a clean state.
            Hide(true);
            // Passing null matches none of the panels, so all three content panels are switched
            // off.
            SetActiveContent(null);

            foreach (ISocialUC socialUC in uiControllers)
            {
                if (socialUC != null)
                {
                    socialUC.Init(this);
                }
            }
        }

        public override void Dispose () {
            Hide(true);
            base.Dispose ();

            foreach (ISocialUC socialUC in uiControllers)
            {
                if (socialUC != null)
                {
                    socialUC.Dispose();
                }
            }
        }

        /// <summary>
        /// Turn on active tab.
        /// </summary>
        public override void Show() {
            base.Show();
            // The subscription must come before tabContainer.Init, because that call broadcasts
            // the tab-clicked event this menu needs to receive.
            Core.GlobalEventDispatcher.Subscribe("SOCIAL_TAB_CLICKED", this);

            SocialNotificationCenter.Instance.Register(SocialNotificationType.Inbox, this);

            // Passing CurrentTab re-selects whichever tab was selected before this Show.
            tabContainer.Init(TabContainer.CurrentTab);
            // This runs after the default selection, so hiding the clan tab does not change which
            // tab is selected.
            tabContainer.SetTabActive(CLAN_MATES_TAB, Clans.ClientClanManager.ClanFeatureUnlocked); //Turn OFF Clans tab if locked
            facebookInset.Show(global::Facebook.Unity.FB.IsLoggedIn, ConnectToFacebook, InviteFromFacebook);
        }

        public override void Hide(bool immediate = false)
        {
            base.Hide(immediate);
            SocialNotificationCenter.Instance.Deregister(SocialNotificationType.Inbox, this);
            Core.GlobalEventDispatcher.Unsubscribe("SOCIAL_TAB_CLICKED", this);
            // Clearing the toggle listeners here matches Show re-adding them in Init, so listeners
            // do not pile up across show/hide cycles.
            tabContainer.Dispose();

            facebookInset.Hide();
        }

        /// <summary>
        /// Handles updating the UI Controller updates.
        /// </summary>
        private void Update()
        {
            if (currentUIController != null)
            {
                currentUIController.Update();
            }
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// This will display the specified error to the user with an "Ok" button which will close the error popup
        /// </summary>
        /// <param name="message">Localized key that has been verified to exist</param>
        public void ShowError(string message)
        {
            Talrora.Managers.PopupManager.Queue.Push(
                "generic",
                null,
                null, 
                new Core.PropertyContainer(new object[] {
                    "numButtons", 1,
                    "titleText", Utils.LocalizationUtils.Get("oh-no"),
                    "bodyText", Utils.LocalizationUtils.Get(message),
                    "button1Text", Utils.LocalizationUtils.Get("ok")
                }),
                // Will be auto closed by the click of the only button.
                string.Empty
            );
        }

        #endregion


        #region Private

        /// <summary>
        /// Gets the controller for the current tab and shows it
        /// </summary>
        private void UpdateUIController()
        {
            // CurrentTab is -1 when no tab is selected, which lands in this branch.
            if (tabContainer.CurrentTab < 0 || tabContainer.CurrentTab >= uiControllers.Length)
            {
                logger.Error("No UIController for Tab {0}", tabContainer.CurrentTab);
                return;
            }

            ISocialUC requestedController = uiControllers[tabContainer.CurrentTab];

            if (currentUIController != null)
            {
                // The previous controller is hidden even when the new tab has no controller,
                // leaving nothing shown.
                currentUIController.Hide();
            }
            currentUIController = requestedController;

            if (currentUIController == null)
            {
                logger.Error("No UIController for Tab {0}", tabContainer.CurrentTab);
                return;
            }

            currentUIController.Show();
        }

        /// <summary>
        /// Enables <paramref name="targetContent"/> and disables all other content.
        /// </summary>
        /// <param name="targetContent">Target content.</param>
        public void SetActiveContent(GameObject targetContent)
        {
            // Each panel is active only when it is the target; unknown objects or null turn all
            // three off.
            FriendsList.gameObject.SetActive(FriendsList.gameObject == targetContent);
            ClanMemberList.gameObject.SetActive(ClanMemberList.gameObject == targetContent);
            Inbox.gameObject.SetActive(Inbox.gameObject == targetContent);
        }

        #endregion


        #region Public Methods

        public void OnVisitPlayerClicked(string userId)
        {
            logger.Warn("TODO: Implement Visiting");
        }

        public void ConnectToFacebook()
        {
            SocialConnectUtils.TrackConnectStart("social_hub");

            var loginRequest = new FacebookLoginRequest();
            loginRequest.Permissions = Facebook.Permissions.LoginPermissions;
            // After a successful login the inset is hidden because the connect prompt is no longer
            // needed.
            loginRequest.TaskCompleted += unused_param => {
                SocialConnectUtils.TrackFBConnect("social_hub");
                facebookInset.Hide();
            };
                
            loginRequest.TaskError += unused_param => Utils.UIUtil.ShowFacebookErrorPopup("facebook-error-connect");

            loginRequest.StartTask();
        }

        public void InviteFromFacebook()
        {
            Debug.LogWarning("TODO: Implement invite");
        }

        #endregion
        #region Event Handling
        public void HandleEvent(string eventType, object eventData)
        {
            switch(eventType) {
                case "SOCIAL_TAB_CLICKED":
                    // The tab container's current selection decides the controller, not the tab
                    // index carried in eventData.
                    UpdateUIController();
                    break;
                case "OPEN_CLAN_SEARCH_EVENT":
                    // The menu hides itself before the social hub opens in the clan state on its
                    // search tab.
                    Hide(false);
                    GameStates.World.WorldUI.Instance.ShowSocialHub(SocialHubVH.SocialHubStates.Clan, ClanContentController.SEARCH_TAB);
                    break;
                default: break;
            }
        }

        public void OnNotificationUpdate(SocialNotificationType type, int value)
        {
            if(type == SocialNotificationType.Inbox)
            {
                // The inbox notification count becomes the inbox tab's badge; zero or less hides
                // it.
                tabContainer.SetTabBadge(INBOX_TAB, value);
            } 
        }

        #endregion

    }
}
