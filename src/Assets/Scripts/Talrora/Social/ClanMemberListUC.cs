/*
 * Drives the clan member panel of the social screen. Show makes the member list the active content
 * and subscribes to the clan search event. It then starts a render task that builds one entry per
 * clan player from the client clan proxy. On completion the entries are hooked to the visit
 * handler and parented into the list view; on error the message is logged and a localized failure
 * key is shown. Events received through HandleEvent are passed on to the shared social view
 * holder.
 */
using System;
using Core;
using Talrora.Social.Clans;

namespace Talrora.Social {
  public class ClanMemberListUC : IEventHandler, ISocialUC {
    private SocialVH               socialVH;
    private ClanMemberListVH   memberListVH;
    private ClanMemberRenderTask   clanMemberRenderTask;

    public void Init(SocialVH vh) {
      this.socialVH = vh;
      this.memberListVH = vh.ClanMemberList;
    }

    public void Dispose() {
      this.socialVH = null;
      this.memberListVH = null;

      this.DisposeTask();
    }

    public void Show() {
      // Disposing the previous task first destroys the rows it created, so calling Show again does
      // not stack duplicate entries.
      this.DisposeTask();

      this.socialVH.SetActiveContent(this.memberListVH.gameObject);

      GlobalEventDispatcher.Subscribe("OPEN_CLAN_SEARCH_EVENT", this, true);

      this.clanMemberRenderTask = new ClanMemberRenderTask(ClientClanManager.ClientClanProxy(), memberListVH.ClanMemberTemplate);
      this.clanMemberRenderTask.TaskCompleted += this.OnClanMemberRenderTaskComplete;
      this.clanMemberRenderTask.TaskError += this.OnClanMemberRenderTaskError;
      this.clanMemberRenderTask.StartTask();

      // Runs straight away so the in-clan or not-in-clan state is set before the task finishes;
      // the completion handler sets it again.
      this.UpdateView();
    }

    public void Hide() {
      GlobalEventDispatcher.Unsubscribe("OPEN_CLAN_SEARCH_EVENT", this);
    }

    public void Update() { }
    public void UpdateView() {
      ClanProxy clanProxy = ClientClanManager.ClientClanProxy();
      memberListVH.UpdateView(clanProxy);
    }

    private void DisposeTask() {
      if (this.clanMemberRenderTask != null) {
        this.clanMemberRenderTask.TaskCompleted -= this.OnClanMemberRenderTaskComplete;
        this.clanMemberRenderTask.TaskError -= this.OnClanMemberRenderTaskError;
        this.clanMemberRenderTask.Dispose();
        this.clanMemberRenderTask = null;
      }
    }

    private void OnClanMemberRenderTaskComplete(Core.AsyncTasks.IAsyncTask task) {
      // The identity check ignores callbacks from a task that has since been replaced by a later
      // Show.
      if (this.clanMemberRenderTask == task) {
        memberListVH.UpdateView(ClientClanManager.ClientClanProxy());
        foreach (GameStates.World.UI.Social.Friends.FriendEntryUIController controller in this.clanMemberRenderTask.Controllers) {
          controller.VisitClicked += this.OnFriendEntryVisitClicked;
          this.memberListVH.AddToList(controller.gameObject);
        }
        this.memberListVH.ResetScrollView();
      }
    }

    private void OnClanMemberRenderTaskError(Core.AsyncTasks.IAsyncTask task) {
      if (this.clanMemberRenderTask == task) {
        SocialVH.logger.Error(this.clanMemberRenderTask.ErrorResult.Message);
        this.socialVH.ShowError(this.CLAN_MEMBER_MESSAGES_FAILURE_LOC_KEY);
      }
    }

    private void OnFriendEntryVisitClicked(object sender, GameStates.World.UI.Social.Friends.FriendEntryUIController.VisitClickedEventArgs e) {
      this.socialVH.OnVisitPlayerClicked(e.Contact.UserId);
    }

    string CLAN_MEMBER_MESSAGES_FAILURE_LOC_KEY = "clan-member-failure";

    /// <summary>
    /// Every event, including the clan search event subscribed in Show, is forwarded unchanged to
    /// the social view holder's own handler.
    /// </summary>
    public void HandleEvent(string eventType, object eventData) {
      ((IEventHandler)this.socialVH).HandleEvent(eventType, eventData);
    }
  }
}
