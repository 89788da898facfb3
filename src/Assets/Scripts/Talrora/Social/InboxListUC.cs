/*
 * Drives the inbox panel. Show replaces any earlier render task and makes the inbox the active
 * content. When the task completes, the view state is set from the message count, and each message
 * row is hooked to the action handler, activated and parented into the list. Pressing a row's
 * action starts a delete request for that message, destroys the row, resets the scroll view and
 * lowers the inbox badge count by one.
 */
namespace Talrora.Social {
  using System;
  using Talrora.GameStates.World.UI.Social.Inbox;
  using UnityEngine;
  using Talrora.GameStates.World;

  public class InboxListUC : ISocialUC {
    private SocialVH          socialVH;
    private InboxVH           inboxVH;

    private InboxRenderTask   currentInboxRenderTask;
    private const string INBOX_MESSAGES_FAILURE_LOC_KEY = "inbox-messages-failure";

    public void Init(SocialVH vh) {
      this.socialVH = vh;
      this.inboxVH = vh.Inbox;
    }
    
    public void Dispose() {
      this.DisposeTask();

      this.socialVH = null;
      this.inboxVH = null;
    }

    public void Show() {
      this.DisposeTask();
      this.socialVH.SetActiveContent(this.inboxVH.gameObject);
      this.currentInboxRenderTask = new InboxRenderTask();
      this.currentInboxRenderTask.TaskCompleted += this.OnInboxRenderTaskComplete;
      this.currentInboxRenderTask.TaskError += this.OnInboxRenderTaskError;
      this.currentInboxRenderTask.StartTask();
    }

    public void Hide() {
      this.DisposeTask();
    }

    public void Update() { }
    public void UpdateView() { }

    private void DisposeTask() {
      if(this.currentInboxRenderTask != null) {
        this.currentInboxRenderTask.TaskCompleted -= this.OnInboxRenderTaskComplete;
        this.currentInboxRenderTask.TaskError -= this.OnInboxRenderTaskError;
        this.currentInboxRenderTask.Dispose();
        this.currentInboxRenderTask = null;
      }
    }

    private void OnInboxRenderTaskComplete(Core.AsyncTasks.IAsyncTask task) {
      if(this.currentInboxRenderTask == task) {
        // The number of controllers decides which view state the inbox shows.
        this.inboxVH.UpdateView(this.currentInboxRenderTask.Controllers.Length);
        foreach (InboxMessageUIController controller in this.currentInboxRenderTask.Controllers) {
          controller.ActionClicked += this.OnInboxMessageActionClicked;
          // Rows are activated explicitly before being parented into the layout.
          controller.gameObject.SetActive(true);
          this.inboxVH.AddToList(controller.gameObject);
        }
        this.inboxVH.ResetScrollView();
      }
    }

    private void OnInboxRenderTaskError(Core.AsyncTasks.IAsyncTask task) {
      if(this.currentInboxRenderTask == task) {
        SocialVH.logger.Error(this.currentInboxRenderTask.ErrorResult.Message);
        this.socialVH.ShowError(INBOX_MESSAGES_FAILURE_LOC_KEY);
      }
    }

    private void OnInboxMessageActionClicked(object sender, EventArgs e) {
      // The sender is always a message row, because this handler is only attached to row
      // controllers in the completion handler.
      InboxMessageUIController controller = (InboxMessageUIController)sender;
      // The delete request is started without listening for its result, so the row is removed
      // without waiting for the server.
      controller.Message.CreateDeleteRequest().StartTask();
      GameObject.Destroy(controller.gameObject);
      this.inboxVH.ResetScrollView();

      StandaloneInboxButton inbox = WorldUI.Instance.SocialRegion.StandaloneInboxButton;
      // One message is removed per click, so a badge showing 5 drops to 4.
      inbox.SetNotificationBadgeCount(inbox.CurrentCount - 1);
    }
  }
}
