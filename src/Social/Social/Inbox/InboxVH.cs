/*
 * Drives the inbox list panel. It switches a state controller between a has-messages state and an
 * empty state based on a message count. It parents list items under the layout, then re-lays out
 * the list and resets the scroll view so the contents start at the top.
 */
using UnityEngine;

namespace Talrora.Social
{
    public class InboxVH : MonoBehaviour
    {
        private const string HAS_MESSAGES = "HasMessages";
        private const string NO_MESSAGES = "NoMessages";

        [SerializeField] private Talrora.UI.State.UIStateController inboxSC;
        [SerializeField] private UIScrollView scrollView;
        [SerializeField] private UILayout layout;

        public void UpdateView(int numMessages)
        {
            inboxSC.ChangeState(numMessages > 0 ? HAS_MESSAGES : NO_MESSAGES);
            
            layout.Reposition();
            scrollView.ResetPosition();
        }

        public void AddToList(GameObject go)
        {
            // Passing false keeps the item's local position, rotation and scale instead of its
            // world values, so the layout alone decides where it sits.
            go.transform.SetParent(layout.transform, false);
        }

        public void ResetScrollView()
        {
            layout.Reposition();
            scrollView.ResetPosition();
        }
    }
}
