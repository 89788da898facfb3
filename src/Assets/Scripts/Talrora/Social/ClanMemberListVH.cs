/*
 * View holder for the clan member panel. It switches between in-clan and not-in-clan states,
 * parents entry objects under its layout, resets the scroll view, and broadcasts the clan search
 * event when the find-clan button is pressed.
 */
namespace Talrora.Social {
  using Talrora.GameStates.World.UI.Social.Friends;
  using UnityEngine;
  using Talrora.UI.State;
  using Talrora.Social.Clans;
  using Core;
  using Talrora.Social.Contacts;

  public class ClanMemberListVH : MonoBehaviour {
    private const string IN_CLUB  		 = "InClub";
    private const string NOT_IN_CLUB = "NotInClub";

    public FriendEntryUIController		ClanMemberTemplate { get { return this.clanMemberTemplate; } }

    [SerializeField] private UIStateController              inClanSC;
    [SerializeField] private UIScrollView                   scrollView;
    [SerializeField] private UILayout                       layout;
    [SerializeField] private FriendEntryUIController		  clanMemberTemplate;

    public void UpdateView(ClanProxy clanProxy) {
      // A null proxy and a proxy whose Clan is null both count as not being in a clan.
      if(clanProxy == null || clanProxy.Clan == null) {
        this.inClanSC.ChangeState(NOT_IN_CLUB);
      } else {
        this.inClanSC.ChangeState(IN_CLUB);
      }
    }

    public void AddToList(GameObject go) {
      // Passing false keeps the entry's local transform, so it is placed in the layout's local
      // space.
      go.transform.SetParent(this.layout.transform, false);
    }

    public void ResetScrollView() {
      // The layout is repositioned first so the scroll view resets against the final arrangement
      // of the added rows.
      this.layout.Reposition();
      this.scrollView.ResetPosition();
    }

    public void OnFindClanPressed() {
      GlobalEventDispatcher.DispatchEvent("OPEN_CLAN_SEARCH_EVENT", null);
    }
  }
}
