/*
 * Drives the clan promotion panel for one member by indexing into ClanDataManager.ClanRoles, where
 * a lower index is a higher role. Promote and Demote move a pending index only after a
 * confirmation popup. Nothing is sent to the server until OnClose compares the pending index with
 * the starting one and starts a PromoteClanOp or DemoteClanOp. Promoting from index 1 instead asks
 * again and runs SwapLeaders, which chains a promotion of the member with a demotion of the local
 * player. OnKick sends its operation immediately.
 */
using gs.clan;
using Talrora.AsyncTasks;
using Talrora.Managers;
using Talrora.Social.Clans;
using Talrora.Social.Clans.Ops;
using Talrora.Social.Contacts;
using Talrora.Social.UI;
using Talrora.UI.Popup;
using Talrora.Utils;
using System.Collections.Generic;

namespace Talrora.Social
{
    public class ClanPromoteUI : UnityEngine.MonoBehaviour
    {
        public const string ASSET_ID = "ClanPromotionUI";

        [UnityEngine.SerializeField]
        private ContactRenderer contactRenderer;

        [UnityEngine.SerializeField]
        private TMPro.TextMeshPro currentRankLabel;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject promoteButtonGO;

        [UnityEngine.SerializeField]
        private TMPro.TextMeshPro promoteButtonLabel;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject demoteButtonGO;

        [UnityEngine.SerializeField]
        private TMPro.TextMeshPro demoteButtonLabel;

        /// <summary>
        /// Cleared by Hide, so code that runs after Hide must capture what it needs first.
        /// </summary>
        private gs.clan.Clan clan;

        // Start and current (start starts at the next slot after so it's easier to index into)
        private int startRoleIndex;
        /// <summary>
        /// Both values index ClanRoles; OnClose sends an update only when they differ, and it
        /// promotes when currentRoleIndex is the smaller one.
        /// </summary>
        private int currentRoleIndex;

        /// <summary>
        /// Registers the panel and seeds both indices from the member's stored rank, which falls
        /// back to 3 when the member's entry has no "rank" value.
        /// </summary>
        public void Init (Contact contact, gs.clan.Clan clan)
        {
            this.clan = clan;

            this.gameObject.SetActive (true);
            
            // The panel registered here is removed again in Hide.
            PanelManager.AddPanel(GetComponent<UIPanel>(), true, false);

            // Get the index for this player
            int playerRank = gs.data.Data.Opt<int>(clan.players[contact.UserId], "rank", 3);

            // Get all roles (the index should match because I'm lazy and don't want to build a dictionary for this)
            startRoleIndex = ClanDataManager.ClanRoles.IndexOf(ClanDataManager.GetClanRoleDef((Rank)playerRank));

            // Grab the current role index as well
            currentRoleIndex = startRoleIndex;
            
            // Update the UI
            contactRenderer.Contact = contact;
            contactRenderer.SetShowClanRank(false, true);

            UpdatePromotionView();
        }

        /// <summary>
        /// Clears the contact and clan before deactivating, so later reads of
        /// contactRenderer.Contact or clan see null.
        /// </summary>
        public void Hide ()
        {
            contactRenderer.Contact = null;
            this.clan = null;
            
            PanelManager.RemovePanel(GetComponent<UIPanel>());

            this.gameObject.SetActive(false);
        }

        // This updates the promotion and demotion UI
        private void UpdatePromotionView ()
        {
            // Get all the roles
            List<Talrora.DataModel.Clans.ClanRoleDef> roles = ClanDataManager.ClanRoles;

            // Current
            currentRoleIndex = UnityEngine.Mathf.Clamp(currentRoleIndex, 0, roles.Count - 1);
            // The clamp above keeps the index inside ClanRoles, so an index pushed past either
            // end, or a -1 from IndexOf, still reads a valid role.
            currentRankLabel.text = LocalizationUtils.Get(roles[currentRoleIndex].DisplayId);

            // Update the promote button links (ignore traversal if the target index is a leader)
            if (currentRoleIndex == 1)
            {
                // At index 1 the promote button is hidden; otherwise its label names the role one
                // step up, at currentRoleIndex - 1.
                promoteButtonGO.SetActive(false);
            }
            else
            {
                promoteButtonGO.SetActive(true);
                promoteButtonLabel.text = LocalizationUtils.Get(roles[currentRoleIndex - 1].DisplayId);
            }

            // Demote
            if(currentRoleIndex == roles.Count - 1)
            {
                // At the last role there is nothing lower, so the demote button is hidden;
                // otherwise its label names the role at currentRoleIndex + 1.
                demoteButtonGO.SetActive(false);
            }
            else
            {
                demoteButtonGO.SetActive(true);
                demoteButtonLabel.text = LocalizationUtils.Get(roles[currentRoleIndex + 1].DisplayId);
            }
        }


        public void Dispose ()
        {
        }

        /// <summary>
        /// Commits the pending role. For example, starting at index 3 and stepping up twice gives
        /// index 1, which is below 3, so a PromoteClanOp is sent with ClanRoles[1].GSRank; ending
        /// at index 4 sends a DemoteClanOp instead.
        /// </summary>
        public void OnClose ()
        {
            if(currentRoleIndex != startRoleIndex)
            {
                string actionId;
                // These values are copied into locals because Hide, called before the task starts,
                // clears clan and the renderer's contact, which the success callback would
                // otherwise read.
                var newRank = ClanDataManager.ClanRoles[currentRoleIndex].GSRank;
                var clanId = this.clan.id;
                var userId = this.contactRenderer.Contact.UserId;
                
                GsApiTask<string, Rank> updateTask;

                if(currentRoleIndex < startRoleIndex)
                {
                    updateTask = new PromoteClanOp(this.clan, userId, newRank);
                    actionId = "Promote";
                }
                else
                {
                    updateTask = new DemoteClanOp(this.clan, userId, newRank);
                    actionId = "Demote";
                }

                // On success the change is reported to analytics with the rank's enum name; a
                // failure is only logged.
                updateTask.OperationSucceeded += (IDictionary<string, object> obj) => 
                {
                    AnalyticsManager.TrackEvent(new Analytics.TeamMemberEventHook(clanId, actionId, System.Enum.GetName(typeof(Rank), newRank), userId));
                    Hide();
                };

                updateTask.OperationFailed += (gs.APIError obj) => {
                    UnityEngine.Debug.LogError(obj.Message);
                };

                // The panel closes straight away without waiting for the result.
                Hide();
                updateTask.StartTask();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Sends the kick without a confirmation popup; the success handler reads clan and the
        /// contact, which are still set because Hide runs only after success.
        /// </summary>
        public void OnKick()
        {
            var op = new KickClanOp(this.clan, this.contactRenderer.Contact.UserId);

            op.OperationSucceeded += (IDictionary<string, object> obj) =>
            {
                AnalyticsManager.TrackEvent(new Analytics.TeamMemberEventHook(this.clan.id, "Kick", null, this.contactRenderer.Contact.UserId));
                Hide();
            };

            op.OperationFailed += (gs.APIError obj) => {
                UnityEngine.Debug.LogError(obj.Message);
            };

            op.StartTask ();
        }

        /// <summary>
        /// Queues a two-button generic popup and hands onConfirm to it as the callback; Promote and
        /// Demote are passed here, so the pending index moves only through this popup.
        /// </summary>
        private void ShowOnConfirm(System.Action<BasePopup> onConfirm)
        {
            // Ask the player to confirm the rank change
            PopupManager.Queue.Push("generic",
                onConfirm,
                null,
                new Core.PropertyContainer(new object[]
                {
                    "numButtons", 2,
                    "titleText", LocalizationUtils.Get("clan-confirm-promotion-header"),
                    "bodyText", LocalizationUtils.Get("clan-confirm-promotion-body"),
                    "button1Text", LocalizationUtils.Get("yes"),
                    "button2Text", LocalizationUtils.Get("no")
                    }), string.Empty
            );
        }

        public void OnPromote()
        {
            ShowOnConfirm(Promote);
        }

        /// <summary>
        /// From index 1 the next step up is the top role, so instead of moving the index this asks
        /// again and then runs SwapLeaders.
        /// </summary>
        private void Promote(BasePopup a = null)
        {
            // If we are promoting to a leader rank, have the player confirm with a popup
            if (currentRoleIndex == 1)
            {
                PopupManager.Queue.Push("generic",
                    SwapLeaders,
                    null,
                    new Core.PropertyContainer(new object[]
                    {
                        "numButtons", 2,
                        "titleText", LocalizationUtils.Get("clan-confirm-leader-promotion-header"),
                        "bodyText", LocalizationUtils.Get("clan-confirm-leader-promotion-body"),
                        "button1Text", LocalizationUtils.Get("ok"),
                        "button2Text", LocalizationUtils.Get("cancel")
                    }), string.Empty
                );
            }
            else
            {
                // show the role above
                currentRoleIndex--;
                UpdatePromotionView();
            }
        }

        /// <summary>
        /// Chains the promotion of the member to ClanRoles[0] with the demotion of the local player
        /// to ClanRoles[1], and hides the panel whether the chain completes or errors; the pending
        /// index is not used.
        /// </summary>
        private void SwapLeaders (BasePopup a = null)
        {
            // Create a chain to promote the member to leader and demote the current leader
            Core.AsyncTasks.AsyncTaskChain chain = new Core.AsyncTasks.AsyncTaskChain();
            chain.AddTask(new PromoteClanOp(this.clan, this.contactRenderer.Contact.UserId, ClanDataManager.ClanRoles[0].GSRank));
            chain.AddTask(new DemoteClanOp(this.clan, Managers.ServerIdentityManager.ClientIdentity, ClanDataManager.ClanRoles[1].GSRank));
            chain.TaskCompleted += (obj) => {
                Hide();
            };

            chain.TaskError += (obj) =>
            {
                Hide();
            };

            chain.StartTask();
        }

        public void OnDemote()
        {
            ShowOnConfirm(Demote);
        }

        /// <summary>
        /// Only steps the pending index one role down; the server is called later from OnClose.
        /// </summary>
        private void Demote(BasePopup a = null)
        {
            currentRoleIndex++;
            UpdatePromotionView();
        }
    }
}
