/*
 * Drives the social hub while it shows a single clan. InitContent reads a clan id from the hub's
 * data and gets a proxy for that clan. It wires the proxy's update event, the clan view's join and
 * report buttons, and the global tab-click event to this object. Each update hides all hub content
 * and redraws the current tab, either the clan info view or a member list built on first use.
 * Drawing happens only after the proxy reports it is initialized. Open clans send a join request
 * at once; approval clans show a request dialog. DisposeContent removes every subscription and
 * releases the list and dialog.
 */
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using gs.clan;
using Talrora.Analytics;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.Social.Clans;
using Talrora.Social.Clans.Ops;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.Social
{
    public class ClanInfoContentController : IEventHandler, ISocialContentController
    {
        #region MEMBERS & TABS

        private SocialHubVH            socialHub;
        /// <summary>
        /// Proxy for the clan being viewed. Its OnUpdate triggers UpdateContent, and UpdateForTab
        /// draws nothing until the proxy is initialized.
        /// </summary>
        private ClanProxy              targetClanProxy;
        /// <summary>
        /// Created the first time the members tab is drawn and kept until DisposeContent.
        /// </summary>
        private ClanMemberList         clanMemberList;
        /// <summary>
        /// Request-to-join dialog, created on demand for approval-only clans and reused across
        /// presses.
        /// </summary>
        private ClanJoinRequest           joinRequest;
        #endregion

        #region INIT & UPDATE
        #region Implementation of ISocialContentController

        public ClanInfoContentController()
        {

        }

        /// <summary>
        /// Every subscription made here is mirrored in DisposeContent. Otherwise the proxy and clan
        /// view would keep calling back into a controller whose socialHub has been set to null.
        /// </summary>
        public void InitContent(SocialHubVH vh)
        {
            socialHub = vh;
            string clanId  = null;

            if(!vh.Data.TryGet("clanid", out clanId))
            {
                vh.Hide();
            }
            targetClanProxy = ClientClanManager.GetClanProxy(clanId);
            targetClanProxy.OnUpdate += UpdateContent;
            socialHub.ClanVH.RequestToJoinPressed += OnJoinPressed;
            socialHub.ClanVH.ReportPressed        += OnReportPressed;
            GlobalEventDispatcher.Subscribe("SOCIAL_TAB_CLICKED", this);
        }

        /// <summary>
        /// The proxy, member list and dialog are null-guarded, but socialHub is dereferenced
        /// unconditionally, so InitContent must have run first.
        /// </summary>
        public void DisposeContent()
        {
            if(targetClanProxy != null)
            {
                targetClanProxy.OnUpdate -= UpdateContent;
                targetClanProxy = null;
            }

            if(clanMemberList != null)
            {
                clanMemberList.Dispose();
                clanMemberList = null;
            }

            if(joinRequest != null)
            {
                joinRequest.Dispose();
                // Dispose alone leaves the dialog object in the scene; destroying its GameObject
                // removes it from the hub.
                GameObject.Destroy(joinRequest.gameObject);
                joinRequest = null;
            }

            GlobalEventDispatcher.Unsubscribe("SOCIAL_TAB_CLICKED", this);
            socialHub.ClanVH.ReportPressed        -= OnReportPressed;
            socialHub.ClanVH.RequestToJoinPressed -= OnJoinPressed;
            socialHub                             =  null;
        }

        /// <summary>
        /// All hub content is hidden before the redraw, because each tab branch only shows its own
        /// content.
        /// </summary>
        public void UpdateContent()
        {
            socialHub.HideAllContent();
            UpdateForTab(socialHub.TabContainer.CurrentTab);
        }

        public void Update()
        {

        }

        #endregion
        #endregion

        /// <summary>
        /// Tab 0 shows and refreshes the clan view. Tab 1 builds the member list on first use and
        /// refreshes it. Any other index leaves the hub empty after UpdateContent's HideAllContent.
        /// </summary>
        public void UpdateForTab(int tabIndex)
        {
            // Before the proxy has loaded nothing is drawn; the OnUpdate subscription gives
            // another chance to draw.
            if (!targetClanProxy.Initialized)
            {
                return;
            }

            string content = null;
            switch (tabIndex)
            {
                case 0:
                    socialHub.ClanVH.Show();
                    socialHub.ClanVH.SetContentState("ClanInfo");
                    socialHub.ClanVH.UpdateClanView(targetClanProxy);
                break;

                case 1:
                    if(clanMemberList == null)
                    {
                        clanMemberList = new ClanMemberList();
                        clanMemberList.Init(targetClanProxy.Clan, socialHub, socialHub.LongList);
                    }
                    clanMemberList.UpdateView();
                break;

            }

            if (!string.IsNullOrEmpty(content))
            {
                socialHub.ClanVH.SetContentState(content);
            }
        }

        public void SendJoinRequest(string joinMessage)
        {
            // The clan id is captured in a local so the callbacks, which run after the operation
            // completes, still have it.
            var clanId = targetClanProxy.ClanId;
            JoinClanOp joinRequestOp = new JoinClanOp(targetClanProxy.Clan, new Dictionary<string, object>()
            {
                {"joinMessage", joinMessage}
            });
            
            joinRequestOp.OperationSucceeded += (obj) =>
            {
                // On success the proxy is refreshed and the hub is hidden. A "requested" status
                // means the clan must approve: the request is logged and a confirmation popup is
                // queued. Any other status is tracked as an automatic approval.
                ClientClanManager.UpdateClanProxy(clanId);
                string status = null;
                status                        = gs.data.Data.Opt<string>(obj, "status", null);
                // socialHub may already be null if DisposeContent ran before the reply arrived.
                if (socialHub != null)
                {
                    socialHub.Hide();
                }
                if (status == "requested")
                {
                    AnalyticsManager.TrackEvent(new TeamMemberEventHook(clanId, "Apply"));
                        
                    ClanDataManager.LogJoinRequest(clanId);

                    PopupManager.Queue.Push("generic",
                        null, null,
                        new PropertyContainer(
                            "numButtons", 1,
                            "titleText", LocalizationUtils.Get("clan-request-sent"),
                            "bodyText", LocalizationUtils.Get("clan-request-sent"),
                            "button1Text", LocalizationUtils.Get("ok")
                        ));
                }
                else
                {
                    AnalyticsManager.TrackEvent(new TeamMemberEventHook(clanId, "Approve", "Auto", ServerIdentityManager.ClientIdentity));
                }
            };

            joinRequestOp.OperationFailed += (gs.APIError error) =>
            {
                // The hub is hidden only from inside the callback passed to ShowClanError, and
                // only if it still exists.
                ClanContentVH.ShowClanError(error, () =>
                {
                    if (socialHub != null)
                    {
                        socialHub.Hide();
                    }
                });
            };

            joinRequestOp.StartTask();
        }

        #region Implementation of IEventHandler

        public void HandleEvent(string eventType, object eventData)
        {
            // Tab clicks redraw the current tab through UpdateContent.
            if(eventType == "SOCIAL_TAB_CLICKED")
            {
                UpdateContent();
            }
        }

        #endregion

        private void OnJoinPressed()
        {
            InvalidActionParams invalidParams;
            // If the check fails, the returned parameters are placed at the join button's position
            // and shown as an invalid action. If it passes, open clans are sent an empty join
            // message at once and approval clans get the dialog. Any other permission value does
            // nothing.
            if (ClanDataManager.CanJoinClan(targetClanProxy.Clan, out invalidParams))
            {
                if(targetClanProxy.Clan.joinPermission == JoinPermission.OPEN)
                {
                    SendJoinRequest(string.Empty);
                }
                else if(targetClanProxy.Clan.joinPermission == JoinPermission.APPROVAL)
                {
                    if(joinRequest == null)
                    {
                        // The dialog is instantiated once, parented to the hub without keeping its
                        // world position, and given this controller; later presses only show it
                        // again.
                        joinRequest = AssetManager.Instance.Instantiate<GameObject>("RequestToJoinClanUI").GetComponent<ClanJoinRequest>();
                        joinRequest.transform.SetParent(socialHub.transform, false);
                        joinRequest.Init(this);
                    }
                    joinRequest.Show();
                }
            }
            else
            {
                invalidParams.UIPosition =  (Vector2)socialHub.ClanVH.JoinClanButton.transform.position;
                GameStates.World.WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidParams);
            }
        }

        private void OnReportPressed()
        {
            // Reporting here only records an analytics event.
            AnalyticsManager.TrackEvent(new TeamMemberEventHook(targetClanProxy.ClanId, "Report"));
        }
    }
}
