/*
 * Fills one inbox row from an InboxMessage. InitializeCommon stores the message and switches a
 * state controller by sender type. It then writes the message body, a localized time-ago label and
 * an action label, which depends on whether a gift is attached. The two public initializers then
 * give the renderer either a known contact or a placeholder built from a clan id. Clicking the
 * action button first grants any attached gift whose item definition exists, spawning a tweening
 * loot effect, and then raises ActionClicked so listeners can remove the message. Visit clicks
 * raise VisitClicked with the renderer's contact.
 */
namespace Talrora.GameStates.World.UI.Social.Inbox
{
    using System;
    using System.Collections.Generic;
    using Talrora.Managers;
    using Talrora.Social.Contacts;
    using Talrora.Social.Inbox;
    using Talrora.Social.UI;
    using Talrora.UI.State;
    using Talrora.Utils;
    using TMPro;
    using UnityEngine;

    /// <summary>
    /// UI component for an individual message in the inbox.
    /// </summary>
    public class InboxMessageUIController : MonoBehaviour
    {
        #region Constants
        public const string ASSET_ID = "InboxListContainer";
        #endregion

        #region Events
        /// <summary>
        /// Both events start with an empty delegate, so the click handlers can raise them when
        /// there are no subscribers.
        /// </summary>
        public event EventHandler<VisitClickedEventArgs> VisitClicked = delegate { };

        public event EventHandler ActionClicked = delegate { };
        #endregion

        #region Fields

        [Tooltip("Controller used to switch top-level states")]
        [UnityEngine.SerializeField]
        [UnityEngine.Header("UI Variables")]
        private UIStateController stateController;

        [Tooltip("Component used to render contact-specific information")]
        [SerializeField]
        private ContactRenderer contactRenderer;

        [Tooltip("Text that's changed to the message's sent time")]
        [SerializeField]
        private TextMeshPro sentTimeText;

        [Tooltip("Text that's modified based on the action the player can take")]
        [SerializeField]
        private TextMeshPro actionText;

        [Tooltip("Text that's changed to the message itself")]
        [SerializeField]
        private TextMeshPro messageText;

        [Tooltip("Localization key used for the sent time")]
        [SerializeField]
        private string timeSentLocKey = "time-ago";

        /// <summary>
        /// Placeholder token inside the timeSentLocKey text that is replaced with the formatted
        /// elapsed time.
        /// </summary>
        [Tooltip("Replacement text used for the sent time")]
        [SerializeField]
        private string timeSentReplacementKey = "{TIME_SPAN}";

        [Tooltip("Localization key to use if a gift is attached")]
        [SerializeField]
        private string collectActionLocKey = "collect-with-icon";

        [Tooltip("Localization key to use if no gift is attached")]
        [SerializeField]
        private string acknowledgeLocKey = "ok";

        [Tooltip("State to use if the message is from another player")]
        [SerializeField]
        private string fromPlayerStateName = "FromPlayer";

        [Tooltip("State to use if the message is from a clan")]
        [SerializeField]
        private string fromClanStateName = "FromClan";

        [Tooltip("State to use if the message is from an admin")]
        [SerializeField]
        private string fromAdminStateName = "FromAdmin";
        #endregion

        #region Properties

        /// <summary>
        /// Set by InitializeCommon and read by OnActionButtonClicked and by listeners, so it is
        /// null until one of the initializers has run.
        /// </summary>
        public InboxMessage Message { get; private set; }
        

        #endregion

        public void InitializeWithContact(InboxMessage message, Contact contact)
        {
            this.InitializeCommon(message);

            this.contactRenderer.Contact = contact;
        }

        /// <summary>
        /// Builds a contact from the clan id with no backing network and an empty DisplayInfo,
        /// because the clan icon and name are handled separately. The renderer receives this
        /// placeholder instead of a player contact.
        /// </summary>
        public void InitializeWithClan(InboxMessage message, string clanId)
        {
            this.InitializeCommon(message);

            var contact = new Contact(clanId, BackingNetwork.None);
            contact.Info = new ContactInfo()
            {
                DisplayInfo = new DisplayInfo()
                   
                // clan icon & clan name are handled explicitly
            };

            this.contactRenderer.Contact = contact;
        }

        private void InitializeCommon(InboxMessage message)
        {
            this.Message = message;

            // set up the state
            switch (message.Sender.Type)
            {
                case SenderType.Player:
                    this.stateController.ChangeState(this.fromPlayerStateName);
                    break;
                case SenderType.Clan:
                    this.stateController.ChangeState(this.fromClanStateName);
                    break;
                case SenderType.Admin:
                    this.stateController.ChangeState(this.fromAdminStateName);
                    break;
                // Any sender type other than Player, Clan or Admin throws ArgumentException on the
                // message parameter. Message is already stored at that point, but no text labels
                // have been written.
                default:
                    throw new ArgumentException(string.Concat(
                                         "Cannot display a message with sender type ",
                                         message.Sender.Type), "message");
            }

            // set the message
            this.messageText.text = message.Message;

            // set how long ago the message was sent
            Dictionary<string, string> replacements = new Dictionary<string, string>();
            // The elapsed time is UtcNow minus SentTimeUtc, taken once at initialization, and
            // nothing in this class refreshes it later. The formatted span replaces the
            // placeholder token inside the localized time-ago text.
            replacements[this.timeSentReplacementKey] = LocalizationUtils.Get(
                "(countdown_timer_dynamic_2fig_trim)",
                System.DateTime.UtcNow - message.SentTimeUtc);
            this.sentTimeText.text = LocalizationUtils.Get(this.timeSentLocKey, replacements);

            // set the action text
            this.actionText.text = LocalizationUtils.Get(
                message.Gift != null ? this.collectActionLocKey : this.acknowledgeLocKey);
        }

        public void OnVisitButtonClicked()
        {
            this.VisitClicked(
                this,
                new VisitClickedEventArgs(this.contactRenderer.Contact));
        }

        public void OnActionButtonClicked()
        {
            // If the gift's Type has no item definition, nothing is granted, but ActionClicked is
            // still raised below.
            if (this.Message.Gift != null)
            {
                string itemId = this.Message.Gift.Type;
                if (ItemManager.GetItemDef(itemId) != null)
                {
                    // The gift Quantity is cast to int for the inventory and loot calls.
                    int amount = (int)this.Message.Gift.Quantity;
                    // calculate the depth so that the doober is in front
                    // of the collect button.
                    int depth =  this.GetComponentInParent<UIPanel>().depth +
                                 this.GetComponent<UIWidget>().depth + 1;
                    // Depth example: a parent panel at depth 10 and this widget at depth 3 give
                    // 14, one above the row, so the effect draws over the collect button. The
                    // inventory add runs as an argument, so the item is granted before the effect
                    // is created.
                    LootManager.CreateTweeningLootDoober(
                        InventoryManager.AddGiftInventoryItem(itemId, amount, this.Message.Sender.Id),
                        itemId,
                        amount,
                        this.transform.position,
                        depth);
                }
            }

            // Raised whether or not a gift was granted; the list controllers use it to delete the
            // message and remove the row.
            this.ActionClicked(this, EventArgs.Empty);
        }

        #region Helper Classes

        public class VisitClickedEventArgs : EventArgs
        {
            public VisitClickedEventArgs(Contact contact)
            {
                this.Contact = contact;
            }

            public Contact Contact { get; private set; }
        }

        #endregion
    }
}
