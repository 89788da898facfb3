/*
 * Represents one friend row in a list. Initialize activates the object and hands the contact to a
 * serialized renderer. The visit button callback raises VisitClicked with whatever contact the
 * renderer currently holds.
 */
namespace Talrora.GameStates.World.UI.Social.Friends
{
    using System;
    using Talrora.Social.Contacts;
    using Talrora.Social.UI;
    using UnityEngine;

    /// <summary>
    /// UI controller, used for a "friend" entry in the friends list.
    /// </summary>
    public class FriendEntryUIController : MonoBehaviour
    {
        #region Constants
        public const string ASSET_ID = "FriendsListInsertContainer";
        #endregion

        #region Events

        /// <summary>
        /// Because the event starts with an empty delegate, OnVisitButtonClicked can raise it
        /// without a null check even when nobody has subscribed.
        /// </summary>
        public event EventHandler<VisitClickedEventArgs> VisitClicked = delegate { };

        #endregion

        #region Fields
        [SerializeField]
        [Tooltip("Component used to render contact-specific information")]
        private ContactRenderer contactRenderer;
        #endregion

        #region Properties

        public ContactRenderer ContactRenderer
        {
            get
            {
                return this.contactRenderer;
            }
        }

        #endregion

        public void Initialize(Contact contact)
        {
            this.gameObject.SetActive(true);

            this.contactRenderer.Contact = contact;
        }

        /// <summary>
        /// The contact is read back from the renderer, so the event carries the contact set by the
        /// latest Initialize.
        /// </summary>
        public void OnVisitButtonClicked()
        {
            this.VisitClicked(
                this,
                new VisitClickedEventArgs(this.contactRenderer.Contact));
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
