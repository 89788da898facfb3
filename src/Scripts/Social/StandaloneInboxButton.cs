/*
 * Shows a count badge on an inbox button. The badge object is visible only for counts above zero,
 * while the label always shows the stored count. Awake starts the count at zero.
 */
namespace Talrora.Social
{
    using Talrora.Managers;
    using UnityEngine;
    using Talrora.Social.Clans;

    /// <summary>
    /// Button that opens the inbox.
    /// </summary>
    public class StandaloneInboxButton : MonoBehaviour
    {
        #region Editor Fields
        [SerializeField]
        private GameObject badge;

        [SerializeField]
        private TMPro.TextMeshPro badgeCount;

        #endregion

        public int CurrentCount { get; private set; }

        private void Awake()
        {
            this.SetNotificationBadgeCount(0);
        }

        public void SetNotificationBadgeCount(int count)
        {
            this.CurrentCount = count;
            this.badge.gameObject.SetActive(this.CurrentCount > 0);
            this.badgeCount.text = this.CurrentCount.ToString();
        }
    }
}
