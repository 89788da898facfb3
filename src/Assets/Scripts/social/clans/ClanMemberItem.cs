/*
 * Builds the clan member list in the social hub: ClanMemberList fetches contact info for every
 * player key in a clan, then fills a pool of ClanMemberItem rows, one per returned contact, and
 * sorts them by rank, friendship and name. Each row looks up the member's role and shows visit and
 * manage buttons depending on whether the member is the local player or one the local player may
 * manage. The list subscribes to the clan's change event in Init and refetches on each change.
 * Dispose must be called to unsubscribe and destroy the rows.
 */
using gs.clan;
using Talrora.AsyncTasks;
using Talrora.DataModel.Clans;
using Talrora.Managers;
using Talrora.Social.Contacts;
using Talrora.Social.UI;
using Talrora.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talrora.Social
{
	public class ClanMemberItem : MonoBehaviour
	{
		/// <summary>
		/// Button layout chosen in UpdateView: Manage shows visit and manage, View shows only
		/// visit, and Self shows neither.
		/// </summary>
		public enum MemberItemState
		{
			Manage,
			View,
			Self
		}

		public const string ASSET_ID = "ClanMemberInsert";

		[SerializeField]
		private ContactRenderer contactRenderer;

		[SerializeField]
		private GameObject achievementFooter;

		[SerializeField]
		private TMPro.TextMeshPro lastAchievementLabel;

		[SerializeField]
		private TMPro.TextMeshPro achievementTimestampLabel;

		[SerializeField]
		private UILayout rightSideLayout;

		[SerializeField]
		private GameObject visitButtonGO;

		[SerializeField]
		private GameObject manageButtonGO;

		/// <summary>
		/// Set in Init and cleared in Dispose; the visit and manage handlers call back into it, so
		/// they rely on Init having run.
		/// </summary>
		private SocialHubVH socialHub;

		private Contact contact;

        public Contact Contact => contact;

        /// <summary>
        /// Null when the clan has no role for this member, in which case the row is hidden;
        /// CompareMemberItem reads it to order rows.
        /// </summary>
        public ClanRoleDef MemberRole { get; private set;}

        private gs.clan.Clan clan;

		/// <summary>
		/// Can be called again on a pooled row; each call replaces the stored contact and clan and
		/// recomputes the whole view.
		/// </summary>
		public void Init (SocialHubVH socialHub, Contact contact, gs.clan.Clan clan)
		{
            this.socialHub = socialHub;
            this.contact = contact;
            this.clan = clan;
            contactRenderer.Contact = this.contact;

            UpdateView();
		}

		private void UpdateView()
		{
            achievementFooter.SetActive (false);

            contactRenderer.SetShowClanRank(true);
            contactRenderer.Contact = contact;

            MemberRole = ClanDataManager.GetClanRoleDef(clan, contact.UserId);

            if (MemberRole == null)
            {
                // If we can't access this member, disable this object
                Hide();
                return;
            }

            gameObject.SetActive(true);

            // Self is tested first, so the local player gets no buttons even where CanManagePlayer
            // would allow managing.
            MemberItemState state = MemberItemState.View;

            // If THIS is the current player, they can't visit or manage themselves
            if(contact.UserId == ServerIdentityManager.ClientIdentity)
            {
                state = MemberItemState.Self;
            }
            else if (ClanDataManager.CanManagePlayer(contact.UserId))
            {
                state = MemberItemState.Manage;
            }

            // Update the buttons
            switch(state)
            {
                case MemberItemState.Manage:
                    visitButtonGO.SetActive(true);
                    manageButtonGO.SetActive(true);
                    break;

                case MemberItemState.View:
                    visitButtonGO.SetActive(true);
                    manageButtonGO.SetActive(false);
                    break;

                case MemberItemState.Self:
                    visitButtonGO.SetActive(false);
                    manageButtonGO.SetActive(false);
                    break;
            }

            // Repositioning after toggling the buttons lets the right-side layout account for
            // whichever buttons are now hidden.
            rightSideLayout.Reposition();
		}

		/// <summary>
		/// Drops references but leaves the GameObject active; ClanMemberList calls Hide before this
		/// for rows it no longer needs.
		/// </summary>
		public void Dispose ()
		{
            contactRenderer.Contact = null;

            socialHub = null;

            contact = null;

            clan = null;
		}

		public void Hide ()
		{
			gameObject.SetActive (false);
        }

        public void OnVisitPresssed ()
        {
            socialHub.OnVisitPlayerClicked(contact.UserId);
        }

        public void OnManageUser()
        {
            socialHub.OpenClanPromotion(contact, clan);
        }
    }

    /// <summary>
    /// Owns the pooled rows: rows are reused across refreshes and only destroyed in Dispose.
    /// </summary>
    public class ClanMemberList : System.IDisposable
    {
        /// <summary>
        /// Contacts from the last completed contact-info request; null until the first one
        /// finishes, which keeps UpdateView a no-op until then.
        /// </summary>
        List<Contact> members;
        List<ClanMemberItem> memberItems = new List<ClanMemberItem>();

        gs.clan.Clan clan;
        private SocialHubVH socialHub;
        private UILayout uiLayout;

        public void Init (gs.clan.Clan clan, SocialHubVH socialHub, UILayout uiLayout)
        {
            this.clan = clan;
            this.socialHub = socialHub;
            this.uiLayout = uiLayout;

            socialHub.SetListsInactive();

            // Every clan change triggers a fresh fetch through TargetClan_OnChange; Dispose
            // removes this handler.
            clan.OnChange += TargetClan_OnChange;

            RequestContactInfo();
        }

        // This should fetch the list of players in a team and get contact info
        Contacts.ContactInfoRequest contactInfoRequest;
        Contacts.IFriendListRequest friendListRequest;

        /// <summary>
        /// Stops any request still running before starting new ones, then disposes the current rows
        /// without destroying them so UpdateView can reinitialise them from the new results.
        /// </summary>
        private void RequestContactInfo ()
        {
            if(contactInfoRequest != null)
            {
                contactInfoRequest.StopTask();
                contactInfoRequest = null;
            }

            if(friendListRequest != null)
            {
                friendListRequest.StopTask();
                friendListRequest = null;
            }

            foreach (var item in memberItems)
            {
                item.Dispose();
            }

            // Fetch the latest friend's list
            friendListRequest = Contacts.ContactsManager.CreateGetFriendsListRequest (false);
            friendListRequest.StartTask ();

            // Request contact info for every player in this team
            contactInfoRequest = Contacts.ContactsManager.CreateGetContactInfoRequest (clan.players.Keys.Select (playerId => Contacts.ContactsManager.GetContactById (playerId)), true);
            contactInfoRequest.TaskCompleted += request => {
                // If we don't have results, do nothing. This shouldn't happen
                if(contactInfoRequest == null || contactInfoRequest.Results == null)
                {
                    return;
                }

                members = contactInfoRequest.Results.Keys.ToList();

                UpdateView();
            };

            contactInfoRequest.StartTask ();
        }

        public void UpdateView ()
        {
            // Don't update the member list if we don't have a member list
            if (members == null)
            {
                return;
            }

            socialHub.SetActiveList(uiLayout);

            // Instantiate as many bar items as needed
            int itemCount = 0;

            foreach (Contacts.Contact contact in members)
            {
                if (itemCount >= memberItems.Count)
                {
                    ClanMemberItem clanMember = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(ClanMemberItem.ASSET_ID).GetComponent<ClanMemberItem>();
                    socialHub.AddToList(clanMember.transform, uiLayout, false);

                    memberItems.Add(clanMember);
                }

                memberItems[itemCount].Init(socialHub, contact, clan);
                itemCount++;
            }

            // Disable the remaining items
            for (int i = itemCount; i < memberItems.Count; i++)
            {
                memberItems[i].Hide();
                memberItems[i].Dispose();
            }
            
            // The custom comparer is installed on each refresh; Dispose restores forward sorting.
            uiLayout.sorting = UILayout.Sorting.Custom;
            uiLayout.onCustomSort = CompareMemberItem;
            uiLayout.repositionNow = true;
        }

        /// <summary>
        /// Stops the contact-info request, then disposes and destroys every pooled row before
        /// restoring the layout's sorting, so the layout keeps no rows from this list.
        /// </summary>
        public void Dispose ()
		{
            clan.OnChange -= TargetClan_OnChange;

            if(contactInfoRequest != null)
            {
                contactInfoRequest.StopTask();
                contactInfoRequest = null;
            }

            foreach (var item in memberItems)
            {
                item.Dispose();
                GameObject.Destroy(item.gameObject);
            }

            memberItems.Clear ();
            uiLayout.sorting = UILayout.Sorting.Forward;
            uiLayout.onCustomSort = null;
            clan = null;
            socialHub = null;
        }

        void TargetClan_OnChange (object sender, gs.clan.ClanEventArgs e)
		{
            RequestContactInfo();
		}

        /// <summary>
        /// Orders rows by role rank, then friendship, then display name. For example, GSRank 1
        /// against 3 returns -1, so the rank-1 row comes first; equal ranks fall through to the
        /// friend check, which queries the friend list fetched in RequestContactInfo.
        /// </summary>
        private int CompareMemberItem (Transform x, Transform y)
        {
            var memberItemX = x.GetComponent<ClanMemberItem>();
            var memberItemY = y.GetComponent<ClanMemberItem>();

            if (memberItemX.MemberRole.GSRank != memberItemY.MemberRole.GSRank)
            {
                return memberItemX.MemberRole.GSRank < memberItemY.MemberRole.GSRank ? -1 : 1;
            }

            // They are the same rank, sort on whether they are friends
            var foundPlayers = friendListRequest.Friends.Where(contact => contact.UserId == memberItemX.Contact.UserId || contact.UserId == memberItemY.Contact.UserId);

            // If only one of them is a friend, order by that
            if (foundPlayers.Count() == 1)
            {
                return foundPlayers.First() == memberItemX.Contact ? 1 : -1;
            }

            // Finally, if we still haven't found any difference, compare the names
            return System.StringComparer.CurrentCulture.Compare(memberItemX.Contact.Info.DisplayInfo.Name, memberItemY.Contact.Info.DisplayInfo.Name);
        }
    }
}
