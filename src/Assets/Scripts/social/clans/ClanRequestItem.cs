/*
 * Shows one pending join request in a clan's request list, rendering the requester's id as the
 * name and the request message when there is one. The approve and deny buttons hand the whole item
 * to the owning ClanContentController, which Init must have set.
 */
using Talrora.AsyncTasks;
using Talrora.Managers;
using Talrora.Social.Clans.Ops;
using Talrora.UI;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.Social
{
    public class ClanRequestItem : MonoBehaviour
    {
        public const string ASSET_ID = "ClanRequestItem";

        [UnityEngine.SerializeField]
        private TMPro.TextMeshPro nameLabel;

        [UnityEngine.SerializeField]
        private UIAsyncTexture userIcon;

        [UnityEngine.SerializeField]
        private TMPro.TextMeshPro levelLabel;

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject messageFooter;

        [UnityEngine.SerializeField]
        private TMPro.TextMeshPro messageLabel;

        private ClanContentController clanController;

        private string playerId;

        public string PlayerId { get { return this.playerId; } }

        /// <summary>
        /// Can be called again on a reused item; it replaces the controller and id and reactivates
        /// the object.
        /// </summary>
        public void Init (ClanContentController clanController, string playerId)
        {
            this.clanController = clanController;
            this.playerId = playerId;
            UpdateView();
        }

        private void UpdateView()
        {
            // Contact
            nameLabel.text = playerId;

            // Message
            string message = ClanDataManager.GetRequestToJoinMessage(playerId);
            // The message footer is shown only for a non-empty message.
            messageFooter.SetActive(!string.IsNullOrEmpty(message));
            messageLabel.text = message;

            // finally
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides the item and drops both references, so the approve and deny handlers need a new
        /// Init before use.
        /// </summary>
        public void Dispose ()
        {
            this.gameObject.SetActive(false);
            this.clanController = null;
            this.playerId = null;
        }

        public void OnVisitPresssed ()
        {
        }

        public void OnApprovePressed()
        {
            this.clanController.AcceptJoinRequest(this);
        }

        public void OnDenyPressed()
        {
            this.clanController.DeclineJoinRequest(this);
        }
    }
}
