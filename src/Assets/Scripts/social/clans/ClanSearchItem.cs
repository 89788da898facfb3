/*
 * Renders one clan search result from a ClanProxy looked up by id. It shows the name, badge, join
 * permission, member count against the maximum, and portraits of the given friends who are in the
 * clan. Init subscribes UpdateView to the proxy's update event and asks ClientClanManager to fetch
 * the clan when the proxy has none yet, so the row fills in when the data arrives. Dispose
 * unsubscribes, and Init calls it first so a reused row never listens to two proxies.
 */
using Talrora.Social.Clans;
using Talrora.Social.Contacts;
using Talrora.Social.UI;
using Talrora.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talrora.Social
{
    public class ClanSearchItem : MonoBehaviour
    {
        public const string ASSET_ID = "ClanSearchItem";

        [SerializeField]
        private GameObject container;

        [SerializeField]
        private TMPro.TextMeshPro nameLabel;

        [SerializeField]
        private ClanBadgeRenderer badgeRenderer;

        [SerializeField]
        private TMPro.TextMeshPro permissionLabel;

        [SerializeField]
        private TMPro.TextMeshPro rankLabel;

        [SerializeField]
        private TMPro.TextMeshPro memberCountLabel;

        [SerializeField]
        private UILayout leftLayout;

        [SerializeField]
        private ContactRenderer[] friendPortraits;

        [SerializeField]
        private GameObject additionalFriendsGO;

        [SerializeField]
        private TMPro.TextMeshPro additionalFriendsLabel;

        [SerializeField]
        private GameObject hasFriendsIcon;

        /// <summary>
        /// Held between Init and Dispose; UpdateView runs each time it raises OnUpdate.
        /// </summary>
        private ClanProxy clanProxy;

        /// <summary>
        /// Contacts checked against the clan's player keys to find friends who are members.
        /// </summary>
        private ICollection<Contact> friends;

        private System.Action<string> onMoreInfo;

        public void Init (string clanId, ICollection<Contact> friends, System.Action<string> onMoreInfo)
        {
            Dispose();

            this.gameObject.SetActive(true);
            this.clanProxy = ClientClanManager.GetClanProxy(clanId);
            this.friends = friends;
            this.onMoreInfo = onMoreInfo;

            // UpdateView runs once immediately, which hides the container while the clan is not
            // loaded.
            clanProxy.OnUpdate += UpdateView;
            UpdateView();

            // Update the information
            if (clanProxy.Clan == null)
            {
                ClientClanManager.UpdateClanProxy(clanId);
            }
        }

        private void UpdateView()
        {
            // If we don't have the clan yet, don't attempt to update this view
            if (clanProxy.Clan == null)
            {
                container.SetActive(false);
                return;
            }
            else if (!container.activeSelf)
            {
                container.SetActive(true);
            }

            // Grab the clan
            var clan = clanProxy.Clan;

            // Grab friends on the team
            var friendsOnTeam = friends.Where(contact => clan.players.ContainsKey(contact.UserId)).ToArray();

            // Update Labels
            this.nameLabel.text = clan.displayName;

            // Update the badge
            badgeRenderer.ClanProxy = this.clanProxy;

            // Update the permission
            this.permissionLabel.text = Managers.ClanDataManager.GetClanPermissionDef(clan.joinPermission).Description;

            // Update the ranking
            this.rankLabel.text = "0";

            // Update the memebers
            this.memberCountLabel.text = Utils.LocalizationUtils.Get("n-of-m", new Dictionary<string, string>() { { "{NUMERATOR}", clan.players.Keys.Count.ToString() }, { "{DENOMINATOR}", Managers.ClanDataManager.ClanSettings.MaxMemberCount.ToString() } });

            // Update friends
            bool hasFriends = friendsOnTeam.Length > 0;
            // A +N badge is needed only when there are more friends than portraits. For example,
            // with 4 portraits and 6 friends, additionalFriendCount is 6 - 3 = 3, so the label
            // reads "+3".
            bool hasAdditionalFriends = friendsOnTeam.Length > this.friendPortraits.Length;
            hasFriendsIcon.gameObject.SetActive(hasFriends);
            additionalFriendsGO.gameObject.SetActive(hasAdditionalFriends);
            var additionalFriendCount = friendsOnTeam.Length - (this.friendPortraits.Length - 1);

            // The label text is set whenever any friend is present, but additionalFriendsGO is
            // shown only when hasAdditionalFriends is true.
            if (hasFriends)
            {
                additionalFriendsLabel.text = "+" + additionalFriendCount;
            }
            
            // Portrait i shows friendsOnTeam[i] when that friend exists, except the portrait at
            // index Length - 2, which is hidden when there are extra friends. With 4 portraits and
            // 6 friends, portraits 0, 1 and 3 show friends 0, 1 and 3, and portrait 2 is hidden.
            for (int i = 0; i < this.friendPortraits.Length; i++)
            {
                if (i < friendsOnTeam.Length)
                {
                    // If we are on the last 'shown' icon, and have a positive additional friend count, reserve the last friend icon for the +N text
                    if (i != this.friendPortraits.Length - 2 || !hasAdditionalFriends)
                    {
                        friendPortraits[i].gameObject.SetActive(true);
                        friendPortraits[i].Contact = friendsOnTeam[i];
                    }
                    else
                    {
                        friendPortraits[i].gameObject.SetActive(false);
                    }
                }
                else
                {
                    friendPortraits[i].gameObject.SetActive(false);
                }
            }

            // Repositions after the portraits and icons toggle, so the left layout accounts for
            // what was shown or hidden.
            leftLayout.Reposition();
        }

        /// <summary>
        /// clanProxy is null-checked, so this also handles a row that was never initialised; it
        /// always deactivates the object.
        /// </summary>
        public void Dispose ()
        {
            if (this.clanProxy != null)
            {
                this.clanProxy.OnUpdate -= UpdateView;
                this.clanProxy = null;
            }

            this.friends = null;
            
            this.gameObject.SetActive(false);
        }

        public void MoreInfoPressed()
        {
            // Passes the proxy's clan id to the callback given in Init; nothing happens when no
            // callback was given.
            this.onMoreInfo?.Invoke(this.clanProxy.ClanId);
        }
    }

}
