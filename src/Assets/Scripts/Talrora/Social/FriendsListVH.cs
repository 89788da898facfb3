/*
 * View holder for the friends panel. It chooses the has-friends or no-friends state from a count,
 * parents entry rows under its layout and resets the scroll view after rows are added.
 */
namespace Talrora.Social {
  using Talrora.GameStates.World.UI.Social.Friends;
  using UnityEngine;
  using Talrora.UI.State;

  public class FriendsListVH : MonoBehaviour {
    private const string HAS_FRIENDS      = "hasFriends";
    private const string HAVE_NO_FRIENDS  = "HaveNoFriends";

    [SerializeField] private UIStateController              hasFriendsSC;
    [SerializeField] private UIScrollView                   scrollView;
    [SerializeField] private UILayout                       layout;
    [SerializeField] private FriendEntryUIController        friendEntryTemplate;

    public FriendEntryUIController FriendEntryTemplate { get { return this.friendEntryTemplate; } }

    public void UpdateView(int numFriends) {
      // For example, 3 gives "hasFriends", while 0 or any negative count gives "HaveNoFriends".
      this.hasFriendsSC.ChangeState(numFriends > 0 ? HAS_FRIENDS : HAVE_NO_FRIENDS);
    }

    public void AddToList(GameObject go) {
      // Passing false keeps the row's local transform relative to the layout.
      go.transform.SetParent(this.layout.transform, false);
    }

    public void ResetScrollView() {
      // Repositioning first lets the scroll reset use the final row arrangement.
      this.layout.Reposition();
      this.scrollView.ResetPosition();
    }
  }
}
