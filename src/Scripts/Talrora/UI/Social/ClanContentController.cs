/*
 * Runs the clan section of the social hub. InitContent hooks view buttons, the global tab-click
 * event, clan connect and disconnect, and clan-request badges, and DisposeContent unhooks them.
 * Most server operations (leave, search, create or edit) only raise the updateView flag when they
 * succeed, and the next Update call redraws the current tab through UpdateContent and
 * UpdateForTab. Search and request rows are pooled in lists and reused by index, and spare rows
 * are disposed rather than destroyed. A friend list fetched at init feeds the search rows and the
 * recommended-clan query.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using gs;
using System;
using gs.clan;
using Core;
using Core.AsyncTasks;
using Talrora.AsyncTasks;
using Talrora.Social.Clans;
using Talrora.Analytics;
using Core.Utils;
using Talrora.DataModel.Clans;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.Social.Clans.Ops;
using Talrora.Social.Contacts;
using Talrora.UI;
using Talrora.UI.Popup;
using Talrora.Utils;

namespace Talrora.Social
{
	public class ClanContentController : IEventHandler, ISocialContentController, ISocialNotificationListener
	{
		/// <summary>
		/// Tab indices checked against TabContainer.CurrentTab and passed to SelectTab;
		/// UpdateForTab switches on them.
		/// </summary>
		public const int GUILD_TAB = 0;
		public const int GUILD_MEMBER_TAB = 1;
		public const int SEARCH_TAB = 2;
		public const int GUILD_REQUEST_TAB = 3;

		/// <summary>
		/// Set in InitContent and cleared in DisposeContent; friend-list callbacks test it for null
		/// so they do nothing after disposal.
		/// </summary>
		private SocialHubVH socialHub;

		/// <summary>
		/// Null means the player has no clan, and UpdateForTab shows the no-clan states in that
		/// case. It is set at init or on connect and cleared when leaving succeeds.
		/// </summary>
		private ClanProxy clanProxy;

		/// <summary>
		/// Created each time the create/edit panel opens and destroyed in CloseCreateEditPopup.
		/// </summary>
		private CreateEditClanUI createEditUI;

		/// <summary>
		/// A second social hub opened on top to show one clan's details, released on close or in
		/// DisposeContent.
		/// </summary>
		private SocialHubVH clanInfo;

		// handles updating UI for the following frame
		private bool updateView;

		/// <summary>
		/// Built lazily on the first visit to the members tab and dropped on disconnect, so the
		/// next visit builds it again from the current clan.
		/// </summary>
		private ClanMemberList clanMemberList;

		// clan search/get more
		private string[] searchedClans = new string[0];
		/// <summary>
		/// Row i shows searchedClans[i]. Rows past the result count are disposed but kept in the
		/// list for reuse; the request list works the same way.
		/// </summary>
		private List<ClanSearchItem> clanSearchItems = new List<ClanSearchItem>();
		private List<ClanRequestItem> clanRequestItems = new List<ClanRequestItem>();

		/// <summary>
		/// Page offset into recommended results. Zero means the first page, the only one where
		/// friends' clans are put in front.
		/// </summary>
		private int currentSuggestOffset = 0;
		/// <summary>
		/// Friends stays null until the fetch finishes; readers fall back to an empty array or wait
		/// for TaskCompleted.
		/// </summary>
		private PopulatedFriendListRequest friendListRequest;

		private gs.log.Logger logger = gs.LoggerFactory.GetLogger<ClanContentController>();

		/// <summary>
		/// Must run before any other member, since they all dereference socialHub.
		/// </summary>
		public void InitContent (SocialHubVH vh)
		{
			socialHub = vh;

            ClanContentVH clanVH = socialHub.ClanVH;
			clanVH.FindClanPressed += OnFindClanPressed;
			clanVH.CreateClanPressed += OnCreateEditPressed;
			clanVH.EditPressed += OnCreateEditPressed;
			clanVH.SearchPressed += OnSearchPressed;
			clanVH.LeavePressed += OnLeavePressed;
			clanVH.ViewMembersPressed += OnViewMembersPressed;
            clanVH.GetMorePressed += OnGetMorePressed;

			// Tab clicks arrive through HandleEvent; connect and disconnect swap clanProxy and the
			// member list.
			GlobalEventDispatcher.Subscribe ("SOCIAL_TAB_CLICKED", this);
			GS.Api.ClanManager.OnConnect += ClanManagerOnConnect;
			GS.Api.ClanManager.OnDisconnect += ClanManagerOnDisconnect;

			// get clan/member info
			if (GS.Api.ClanManager.currentClan != null) {
				// Only subscribed when already in a clan; otherwise ClanManagerOnConnect sets the
				// proxy up later.
				clanProxy = ClientClanManager.ClientClanProxy ();
				clanProxy.OnUpdate += OnClanChanged;
            }

            SocialNotificationCenter.Instance.Register(SocialNotificationType.ClanRequest, this);

            // Forced fetch. When it completes the view is redrawn so search rows get friend data,
            // unless the controller has been disposed.
            friendListRequest = ContactsManager.CreateGetPopulateFriendListRequest(force: true);
            friendListRequest.TaskCompleted += (IAsyncTask _) =>  {
                if (socialHub != null) {
                    UpdateContent();
                }
            };
            friendListRequest.StartTask();
		}

		public void DisposeContent () 
		{
            // Reads socialHub before it is cleared at the end of this method.
            socialHub.ClanVH.ReturnSearchListButton();

            searchedClans = null;
			// Search rows are destroyed here, unlike in UpdateForTab, where spare rows are only
			// disposed.
			for (int i = 0; i < clanSearchItems.Count; i++) {
				clanSearchItems [i].Dispose ();
				GameObject.Destroy (clanSearchItems [i].gameObject);
			}
			clanSearchItems.Clear ();

			for (int i = 0; i < clanRequestItems.Count; i++) {
				clanRequestItems [i].Dispose ();
				GameObject.Destroy (clanRequestItems [i].gameObject);
			}
			clanRequestItems.Clear ();
			
			ClanContentVH clanVH = socialHub.ClanVH;
			clanVH.GetMorePressed -= OnGetMorePressed;
			clanVH.ViewMembersPressed -= OnViewMembersPressed;
			clanVH.LeavePressed -= OnLeavePressed;
			clanVH.SearchPressed -= OnSearchPressed;
			clanVH.EditPressed -= OnCreateEditPressed;
			clanVH.CreateClanPressed -= OnCreateEditPressed;
			clanVH.FindClanPressed -= OnFindClanPressed;

			GlobalEventDispatcher.Unsubscribe ("SOCIAL_TAB_CLICKED", this);
			GS.Api.ClanManager.OnConnect -= ClanManagerOnConnect;
			GS.Api.ClanManager.OnDisconnect -= ClanManagerOnDisconnect;

			if (clanMemberList != null) {
				clanMemberList.Dispose ();
				clanMemberList = null;
			}

			if (clanProxy != null) {
				clanProxy.OnUpdate -= OnClanChanged;
			}

            SocialNotificationCenter.Instance.Deregister(SocialNotificationType.ClanRequest, this);

            if (clanInfo != null) {
                clanInfo.Dispose();
                clanInfo = null;
            }

			// Cleared last, because the steps above still use it; pending callbacks test it for
			// null.
			socialHub = null;
		}
		
		/// <summary>
		/// Hides every hub panel first, so only the clan view and the current tab's content remain
		/// visible.
		/// </summary>
		public void UpdateContent()
		{
            socialHub.HideAllContent ();
            socialHub.ClanVH.Show ();
            UpdateForTab(socialHub.TabContainer.CurrentTab);
		}

		/// <summary>
		/// Polled once a frame. Many success handlers only set updateView, so redraws are batched
		/// here and run at most once per call.
		/// </summary>
		public void Update () {
			if (updateView) {
				UpdateContent ();
				updateView = false;
			}
		}

		/// <summary>
		/// contentState collects the view state for the tab, and it is applied once at the end,
		/// only when non-empty. The members tab leaves it null.
		/// </summary>
		public void UpdateForTab(int tabIndex)
		{
            string contentState = null;
			switch (tabIndex) {
                case GUILD_TAB: // Guild
                    // No proxy means no clan, so the no-clan panel replaces the clan info.
                    if (clanProxy == null) {
                        contentState = "NoClan";
                        socialHub.ClanVH.UpdateForNoClan();
                    }
                    else {
                        contentState = "MyClan";
                        socialHub.ClanVH.SetContentState (contentState);
                        UpdateClanInfo();
                    }
                    break;
                case GUILD_MEMBER_TAB: // GUILD MEMBERS
                    socialHub.HideAllContent ();
                    // With no clan the join prompt is shown instead of a member list.
                    if (clanProxy == null) {
                        socialHub.SetJoinClanActive(true);
                        break;
                    }
                    if (clanMemberList == null) {
                        clanMemberList = new ClanMemberList ();
                        clanMemberList.Init (clanProxy.Clan, socialHub, socialHub.LongList);
                    }
                    clanMemberList.UpdateView ();
                    break;
                case SEARCH_TAB: // SEARCH/GET MORE
                    contentState = "FindClan";

                    // The empty-results label shows only for an empty recommended page. A user
                    // search with no hits hides the recommended label, so noResults stays false
                    // and the empty short list shows.
                    bool noResults = socialHub.ClanVH.RecommenedGuildLabelGO.activeInHierarchy && searchedClans.Length == 0;
                    socialHub.SetShortListActive(!noResults);
                    socialHub.ClanVH.NoResultsLabelGO.SetActive(noResults);

                    // Reuses rows by index and creates new ones only when the pool is short; with
                    // 5 results and 8 pooled rows, rows 0–4 are re-initialised and 5–7 are
                    // disposed below.
                    for (int i = 0; i < searchedClans.Length; i++) {
                        ClanSearchItem item;
                        if (i < clanSearchItems.Count) {
                            item = clanSearchItems [i];
                        }
                        else {
                            GameObject itemGO = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject> ("ClanSearchItem");
                            item = itemGO.GetComponent<ClanSearchItem> ();
                            socialHub.AddToList (item.transform, socialHub.ShortList, false);
                            clanSearchItems.Add (item);
                        }
                        // Friends may still be loading, so an empty array stands in for the friend
                        // data until InitContent's callback redraws.
                        item.Init (searchedClans [i], friendListRequest.Friends ?? new Contact[0], OpenClanInfo);
                    }
                    // Surplus rows stay parented in the short list and are only disposed.
                    for (int i = searchedClans.Length; i < clanSearchItems.Count; i++) {
                        clanSearchItems [i].Dispose ();
                    }

                    // move button to bottom
                    socialHub.ClanVH.SearchListButtonParent.transform.SetAsLastSibling();

                    // The short list is always repositioned with the flag set to true.
                    socialHub.RepositionList (socialHub.ShortList, true);
                    break;
                case GUILD_REQUEST_TAB: // JOIN REQUESTS
                    // Pending join requests are held as keys in clan.pending.
                    Clan clan = clanProxy.Clan;
                    if (clan != null && clan.pending.Count > 0) {
                        contentState = "ClanRequest";
                        socialHub.SetLongListActive (true);

                        // Add info widget(s) for members.
                        int numClanRequests = 0;
                        // numClanRequests doubles as the pool index, filling rows in the order of
                        // the pending keys.
                        foreach (var pendingMember in clan.pending.Keys) {
                            ClanRequestItem item;
                            if (numClanRequests < clanRequestItems.Count) {
                                item = clanRequestItems [numClanRequests];
                            }
                            else {
                                GameObject itemGO = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject> ("ClanRequestItem");
                                item = itemGO.GetComponent<ClanRequestItem> ();
                                socialHub.AddToList (item.transform, socialHub.LongList, false);
                                clanRequestItems.Add (item);
                            }
                            item.Init (this, pendingMember);
                            numClanRequests++;
                        }

                        // Clear out unused widgets.
                        for (int i = clan.pending.Count; i < clanRequestItems.Count; i++) {
                            // Rows past the pending count are disposed but kept for later reuse.
                            clanRequestItems [i].Dispose ();
                        }

                        // Passes true only when the view is leaving a different state, so a
                        // refresh within the request list passes false.
                        socialHub.RepositionList (socialHub.LongList, contentState != socialHub.ClanVH.GetContentState());
                    }
                    else {
                        // Either no clan data or no pending requests.
                        contentState = "NoClanRequest";
                    }
                    break;
			}

			// Set content state for clan tab
			if (!String.IsNullOrEmpty(contentState)) {
				socialHub.ClanVH.SetContentState (contentState);
			}
		}

		/// <summary>
		/// The redraw happens on the next Update, not here.
		/// </summary>
		private void ClanOpSucceeded(System.Collections.Generic.IDictionary<string, object> obj)
		{
			updateView = true;
		}
		
		/// <summary>
		/// Logs the error and shows it to the player; the view is not redrawn.
		/// </summary>
		private void ClanOpFailed(APIError error)
		{
			this.logger.Error(error.Message);
			ClanContentVH.ShowClanError(error);
		}

        /// <summary>
        /// The flags let a caller skip the default handlers. Accept and decline pass
        /// assignSucceeded false because they recycle their row themselves instead of flagging a
        /// redraw.
        /// </summary>
        private void StartClanOp(AsyncOpTask op, bool assignSucceeded = true, bool assignFailed = true)
        {
            if (assignSucceeded) {
                op.OperationSucceeded += ClanOpSucceeded;
            }
            if (assignFailed) {
                op.OperationFailed += ClanOpFailed;
            }
            op.StartTask ();
        }

		/// <summary>
		/// The optional BasePopup parameter lets the confirmation popup call this method.
		/// </summary>
		private void LeaveClan(BasePopup basePopup = null)
		{
			// Captured first because the success handler nulls clanProxy before the analytics call
			// could read it.
			string leftClanId = clanProxy.ClanId;
			LeaveClanOp op = new LeaveClanOp (clanProxy.Clan);
			// This handler is added before StartClanOp adds ClanOpSucceeded. clanProxy is already
			// null when the redraw flag is set, so the guild tab redraws in its no-clan state.
			op.OperationSucceeded += (System.Collections.Generic.IDictionary<string, object> obj) => {
                ContactsManager.InvalidateContactCache(ServerIdentityManager.ClientIdentity);

			    CompetitionDataManager.Instance.ClearState();
			    CompetitionDataManager.Instance.Dispose();

                AnalyticsManager.TrackEvent(new TeamMemberEventHook(leftClanId, "Leave", null, null));

                clanProxy = null;
			};
			StartClanOp (op);
		}

        /// <summary>
        /// The row supplies the player id, and on success the row is recycled instead of the view
        /// being redrawn.
        /// </summary>
        public void AcceptJoinRequest(ClanRequestItem clanRequestItem)
        {
            AcceptClanOp op = new AcceptClanOp(clanProxy.Clan, clanRequestItem.PlayerId, new Dictionary<string, object>());
            op.OperationSucceeded += (System.Collections.Generic.IDictionary<string, object> obj) => {
                AnalyticsManager.TrackEvent(new TeamMemberEventHook(
                    clanProxy.ClanId,
                    "Approve",
                    "Manual",
                    clanRequestItem.PlayerId
                ));

                OnRequestHandleSuccess(clanRequestItem);
            };
            StartClanOp (op, assignSucceeded: false);
        }

        public void DeclineJoinRequest(ClanRequestItem clanRequestItem)
        {
            DeclineClanOp op = new DeclineClanOp(clanProxy.Clan, clanRequestItem.PlayerId);
            op.OperationSucceeded += (System.Collections.Generic.IDictionary<string, object> obj) => {
                AnalyticsManager.TrackEvent(new TeamMemberEventHook(
                    clanProxy.ClanId,
                    "Deny",
                    null, // source
                    clanRequestItem.PlayerId
                ));

                OnRequestHandleSuccess(clanRequestItem);
            };
            StartClanOp(op, assignSucceeded: false);
        }

        /// <summary>
        /// Moves the handled row to the end of both the pool and the hierarchy, so rows still in
        /// use keep the low indices that UpdateForTab fills first.
        /// </summary>
        private void OnRequestHandleSuccess(ClanRequestItem itemToRecycle)
        {
            // move the recycled item to the end of the list
            clanRequestItems.Remove(itemToRecycle);
            itemToRecycle.Dispose();
            itemToRecycle.transform.SetAsLastSibling();
            clanRequestItems.Add(itemToRecycle);
        }

        /// <summary>
        /// The server limit is reduced by the number of friend clans placed in front, so the
        /// combined list stays within limit. For example, a limit of 10 with 3 friend clans asks
        /// the server for 7.
        /// </summary>
        private void StartSearchOp(IList<object> searchParams, int limit, int offset=0, List<string> friendClanIds=null)
        {
            if (friendClanIds != null) {
                limit -= friendClanIds.Count;
            }

            SearchClanOp searchOp = new SearchClanOp(searchParams, limit, offset);
            searchOp.OperationSucceeded += (System.Collections.Generic.IDictionary<string, object> obj) => {
                if (friendClanIds != null) {
                    // Friend clans come first, followed by the server results.
                    searchedClans = friendClanIds.Concat(searchOp.FoundClanIds).ToArray();
                }
                else {
                    searchedClans = searchOp.FoundClanIds.ToArray();
                }

                updateView = true;
            };
            searchOp.OperationFailed += ClanOpFailed;
            searchOp.StartTask();
        }

		#region Event handlers

		/// <summary>
		/// Any tab click redraws. A click landing on the search tab also restarts the recommended
		/// list from its first page.
		/// </summary>
		public void HandleEvent (string eventType, object eventData)
		{
			if (eventType == "SOCIAL_TAB_CLICKED") {
				if (socialHub.TabContainer.CurrentTab == SEARCH_TAB) {
                    currentSuggestOffset = 0;
					SearchForRecommended ();
                }
                UpdateContent();
			}
		}

		/// <summary>
		/// The request tab is shown only while the count is above zero, and its badge shows the
		/// count.
		/// </summary>
		public void OnNotificationUpdate(SocialNotificationType type, int value)
		{
			if (type == SocialNotificationType.ClanRequest) { 
				socialHub.TabContainer.SetTabActive(GUILD_REQUEST_TAB, value > 0);
				socialHub.TabContainer.SetTabBadge(GUILD_REQUEST_TAB, value);
			}
		}

		private void OnClanChanged()
		{
			updateView = true;
		}

		/// <summary>
		/// Only the member list is dropped; clanProxy is left as it is.
		/// </summary>
		private void ClanManagerOnDisconnect(object sender, ClanManagerEventArgs e)
		{
			if (clanMemberList != null) {
				clanMemberList.Dispose();
				clanMemberList = null;
			}

			updateView = true;
		}

		/// <summary>
		/// Gets a proxy for the newly current clan, caches the clan, listens for its updates, and
		/// switches to the guild tab.
		/// </summary>
		private void ClanManagerOnConnect(object sender, ClanManagerEventArgs e)
		{
			clanProxy = ClientClanManager.GetClanProxy(GS.Api.ClanManager.currentClan.id);
			ClientClanManager.CacheClan(GS.Api.ClanManager.currentClan);
			clanProxy.OnUpdate += OnClanChanged;

			if (socialHub.TabContainer.CurrentTab != GUILD_TAB) {
				socialHub.TabContainer.SelectTab(GUILD_TAB, true);
			}

			updateView = true;
		}

		private void OnFindClanPressed()
		{
			socialHub.TabContainer.SelectTab (SEARCH_TAB, true);
		}

		private void OnCreateEditPressed()
		{
			// The create and edit buttons share this handler; clan membership picks the panel
			// mode.
			OpenCreateEditUI(clanProxy == null ? "Create" : "Edit");
		}

		private void OnSearchPressed()
		{
			// A hidden recommended label marks the results as a user search, which changes the
			// empty-result display and what Get More does.
			socialHub.ClanVH.RecommenedGuildLabelGO.SetActive (false);

            StartSearchOp(
                SearchClanOp.CreateSearchFilters(socialHub.ClanVH.CurrentSearchTerm, Region.America),
                ClanDataManager.ClanSettings.SearchLimit
            );

            // After a user search the list button reads Clear, and pressing it goes back to the
            // recommended list.
            socialHub.ClanVH.SetSearchListButtonText("Clear");
		}

		private void OnLeavePressed()
		{
			// The leader check applies only when the clan has more than one player, so a lone
			// member can always reach the confirmation.
			if (clanProxy.Clan.players.Count > 1) {
				// Cannot leave the clan while you are the only leader.
				ClanRoleDef selfRole = ClanDataManager.GetSelfRoleDef();
				bool hasOtherLeaders = false;
                foreach(string playerId in clanProxy.Clan.players.Keys) {
                    // Only players ranked officer count; the leader's own rank is not officer, so
                    // it never sets this flag.
                    if (ClanDataManager.GetClanRoleDef(clanProxy.Clan, playerId).GSRank == Rank.officer) {
                        hasOtherLeaders = true;
                        break;
                    }
                }
                if (selfRole.GSRank == Rank.leader && !hasOtherLeaders) {
					InvalidActionParams invalidParams = new InvalidActionParams
	                {
	                    Type = InvalidActionType.LeaveClan,
	                    FloatingText = "Cannot Leave Clan",
	                    UIPosition = socialHub.ClanVH.LeaveClanButton.transform.position,
	                };
	                WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidParams);
					return;
				}
			}
            // A two-button confirmation popup with LeaveClan as its callback.
            PopupManager.Queue.Push("generic", LeaveClan, null, new PropertyContainer(
                "numButtons", 2,
                "titleText", LocalizationUtils.Get("clan-leave-confirmation-header"),
                "bodyText", LocalizationUtils.Get("clan-leave-confirmation-body"),
                "button1Text", LocalizationUtils.Get("cta-yes"),
                "button2Text", LocalizationUtils.Get("cta-no")));
		}

		private void OnViewMembersPressed()
		{
			socialHub.TabContainer.SelectTab (GUILD_MEMBER_TAB, true);
		}

        /// <summary>
        /// An active label means the player is paging recommended clans, so the offset grows by
        /// SuggestLimitTotal each press (with 10: 0, 10, 20). Otherwise the button reads Clear and
        /// the list restarts at offset 0.
        /// </summary>
        private void OnGetMorePressed()
        {
            if (socialHub.ClanVH.RecommenedGuildLabelGO.activeSelf) {
                currentSuggestOffset += ClanDataManager.ClanSettings.SuggestLimitTotal;
            }
            else {
                currentSuggestOffset = 0;
            }
            SearchForRecommended ();
        }

        /// <summary>
        /// Shows the recommended label, clears the search field, and moves the list button into the
        /// short list labelled Get More before querying.
        /// </summary>
        private void SearchForRecommended()
        {
            if (!socialHub.ClanVH.RecommenedGuildLabelGO.activeSelf) {
                socialHub.ClanVH.RecommenedGuildLabelGO.SetActive(true);
            }

            socialHub.ClanVH.SearchTermLabel.ResetTextField ();
            // Reparents only when the button sits somewhere other than the short list.
            if (socialHub.ClanVH.SearchListButtonParent.transform.parent != socialHub.ShortList.transform) {
                socialHub.ClanVH.ReparentSearchListButton(socialHub.ShortList.transform);
            }
            socialHub.ClanVH.SetSearchListButtonText("Get More");

            // wait for friends list to load if needed
            if (friendListRequest.Friends == null) {
                // Defers the query until the friend list loads, then retries if the controller is
                // still live.
                friendListRequest.TaskCompleted += (IAsyncTask obj) => {
                    if (socialHub != null) {
                        SearchForRecommended();
                    }
                };
            }
            else {
                List<string> friendClanIds = new List<string>();

                // create filters for recommended tab
                IEnumerable<string> friendIds = friendListRequest.Friends.Select((Contact contact) => {
                    return contact.UserId;
                });
                // On the first page, friends' clans are ranked by how many friends belong to each.
                // Because GroupBy keeps first-seen order and OrderByDescending is stable, friends
                // in A, A, B, C with a limit of 2 give A, B.
                if (currentSuggestOffset == 0) {
                    // first page, find the friend guild of higher priority and add them
                    string[] friendGuildIds = friendListRequest.Friends.Select((Contact contact) => {
                        return contact.Info.ClanId;
                    }).Where((string clanId) => {
                        return !String.IsNullOrEmpty(clanId);
                    }).GroupBy((id) => id).OrderByDescending((group) => {
                        return group.Count();
                    }).Select((group) => group.First()).Take(
                        ClanDataManager.ClanSettings.SuggestLimitTotal
                    ).ToArray();
                    // The offset is zero in this branch, so every ranked id is copied.
                    for (int i = currentSuggestOffset; i < friendGuildIds.Length; i++) {
                        friendClanIds.Add(friendGuildIds[i]);
                    }
                }

                // On later pages friendClanIds is empty, so the full limit goes to the server at
                // the current offset.
                StartSearchOp(
                    SearchClanOp.CreateRecommendedFilters(friendIds),
                    ClanDataManager.ClanSettings.SuggestLimitTotal,
                    currentSuggestOffset,
                    friendClanIds
                );
            }
        }

        /// <summary>
        /// The clan view renders straight from the proxy.
        /// </summary>
        private void UpdateClanInfo()
        {
            socialHub.ClanVH.UpdateClanView(clanProxy);
        }

		#region Create UI
		/// <summary>
		/// The state string picks create or edit mode. The panel is parented under the hub without
		/// keeping its world position.
		/// </summary>
		private void OpenCreateEditUI (string state)
		{
			createEditUI = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject> ("CreateEditClanUI").GetComponent<CreateEditClanUI> ();
			createEditUI.transform.SetParent(socialHub.transform, false);
            createEditUI.Init (state, CloseCreateEditPopup);
		}

		private void CloseCreateEditPopup()
		{
			// UnityEngine.Object's bool conversion also treats an already destroyed panel as
			// absent.
			if (createEditUI) {
				createEditUI.Dispose ();
				GameObject.Destroy (createEditUI.gameObject);
				createEditUI = null;
			}

			updateView = true;
		}
		#endregion

		#endregion

        /// <summary>
        /// Tab clicks are unsubscribed while the info hub is on top, so they don't redraw this hub.
        /// The info hub is created beside this one under the same parent.
        /// </summary>
        private void OpenClanInfo(string clanId)
        {
            GlobalEventDispatcher.Unsubscribe("SOCIAL_TAB_CLICKED", this);

            PropertyContainer pContainer = new PropertyContainer ();
            pContainer.Add ("clanid", clanId);
            clanInfo = SocialHubVH.CreateSocialHub(socialHub.transform.parent);
            clanInfo.Show(SocialHubVH.SocialHubStates.ClanInfo, 0, pContainer, OnClanInfoClosed, socialHub.OnVisit);
        }
        
        /// <summary>
        /// Destroys the info hub, shows this hub again, and re-subscribes to tab clicks.
        /// </summary>
        private void OnClanInfoClosed()
        {
            clanInfo.Dispose();
            GameObject.Destroy (clanInfo.gameObject);
            clanInfo = null;
            
            socialHub.gameObject.SetActive (true);
            GlobalEventDispatcher.Subscribe("SOCIAL_TAB_CLICKED", this);
        }
	}
}
