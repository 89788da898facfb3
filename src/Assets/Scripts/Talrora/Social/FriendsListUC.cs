/*
 * Drives the friends panel. Show disposes any earlier render task, makes the friends list the
 * active content and starts a FriendsRenderTask that clones the view's entry template. On
 * completion the view switches state by friend count, each entry is hooked to the visit handler
 * and parented into the layout, and the scroll view is reset. On error the message is logged and a
 * localized failure key is shown. Hide and Dispose both dispose the task, which destroys the rows
 * it created.
 */
namespace Talrora.Social {
  using Talrora.GameStates.World.UI.Social.Friends;
  using UnityEngine;

  public class FriendsListUC : ISocialUC {
    private SocialVH          socialVH;
    private FriendsListVH     friendListVH;

    private FriendsRenderTask    currentFriendsRenderTask;

    private const string FRIENDS_FETCH_FAILURE_LOC_KEY = "friends-fetch-failure";

    public void Init(SocialVH vh) {
      this.socialVH = vh;
      this.friendListVH = vh.FriendsList;
    }

    public void Dispose() {
      this.DisposeTask();

      this.socialVH = null;
      this.friendListVH = null;
    }

    public void Show() {
      // Clears rows and handlers from the previous Show before a new fetch begins.
      this.DisposeTask();
      this.socialVH.SetActiveContent(this.friendListVH.gameObject);
      this.currentFriendsRenderTask = new FriendsRenderTask(this.friendListVH.FriendEntryTemplate);
      this.currentFriendsRenderTask.TaskCompleted += this.OnFriendsRenderTaskComplete;
      this.currentFriendsRenderTask.TaskError += this.OnFriendsRenderTaskError;
      this.currentFriendsRenderTask.StartTask();
    }

    public void Hide() {
      this.DisposeTask();
    }

    public void Update() { }
    public void UpdateView() { }

    private void DisposeTask() {
      if(this.currentFriendsRenderTask != null) {
        this.currentFriendsRenderTask.TaskCompleted -= this.OnFriendsRenderTaskComplete;
        this.currentFriendsRenderTask.TaskError -= this.OnFriendsRenderTaskError;
        this.currentFriendsRenderTask.Dispose();
        this.currentFriendsRenderTask = null;
      }
    }

    private void OnFriendsRenderTaskComplete(Core.AsyncTasks.IAsyncTask task) {
      // Callbacks from a task that has since been replaced are ignored.
      if(this.currentFriendsRenderTask == task) {
        // A length of 0 selects the no-friends state.
        this.friendListVH.UpdateView(this.currentFriendsRenderTask.Controllers.Length);
        foreach (FriendEntryUIController controller in this.currentFriendsRenderTask.Controllers) {
          controller.VisitClicked += this.OnFriendEntryVisitClicked;
          this.friendListVH.AddToList(controller.gameObject);
        }
        this.friendListVH.ResetScrollView();
      }
    }

    private void OnFriendsRenderTaskError(Core.AsyncTasks.IAsyncTask task) {
      if(this.currentFriendsRenderTask == task) {
        SocialVH.logger.Error(this.currentFriendsRenderTask.ErrorResult.Message);
        this.socialVH.ShowError(FRIENDS_FETCH_FAILURE_LOC_KEY);
      }
    }

    private void OnFriendEntryVisitClicked(object sender, FriendEntryUIController.VisitClickedEventArgs e) {
      // A visit click passes the clicked contact's user id to the social view holder.
      this.socialVH.OnVisitPlayerClicked(e.Contact.UserId);
    }
  }
}
