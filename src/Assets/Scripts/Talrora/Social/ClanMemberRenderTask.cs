/*
 * Builds entry controllers for the players of a clan as a two-stage async task. It first requests
 * the friends list. On success it requests contact info for each clan player id resolved through
 * ContactsManager, then instantiates one entry controller per returned contact and completes. A
 * failure in either request copies that request's error into ErrorResult and fails the task.
 * Dispose detaches from both requests and destroys any created entry objects, so the owner must
 * call it when it replaces or drops the task.
 */
namespace Talrora.Social {
  using Talrora.Social.Clans;
  using System;
  using Talrora.Social.Contacts;
  using Core.AsyncTasks;
  using gs;
  using System.Linq;
  using Talrora.GameStates.World.UI.Social.Friends;
  using UnityEngine;
  using Core.AssetManager;

  public class ClanMemberRenderTask : AsyncTask, IDisposable {
    public APIError ErrorResult { get; private set; }

    public FriendEntryUIController[] Controllers { get; private set; }

    public ClanMemberRenderTask(ClanProxy clanProxy, FriendEntryUIController template = null) : base(null) {
      this.clanProxy = clanProxy;
      this.template = template;
      if (template != null)
      {
        // The template stays in the scene as the prototype for clones, so it is hidden to keep it
        // from showing as a row.
        template.gameObject.SetActive(false);
      }
    }

    public void Dispose() {
      this.template = null;

      // Unhooking means a request that finishes later can no longer advance this task.
      if (this.friendListRequest != null) {
        this.friendListRequest.TaskCompleted -= this.OnFriendsListRequestComplete;
        this.friendListRequest.TaskError -= this.OnFriendsListRequestError;
        this.friendListRequest = null;
      }

      if (this.infoRequest != null) {
        this.infoRequest.TaskCompleted -= this.OnInfoRequestComplete;
        this.infoRequest.TaskError -= this.OnInfoRequestError;
        this.infoRequest = null;
      }

      if (this.Controllers != null) {
        // Entries already destroyed elsewhere compare equal to null in Unity and are skipped.
        foreach (var controller in this.Controllers.Where(x => x != null)) {
          UnityEngine.Object.Destroy(controller.gameObject);
        }
        this.Controllers = null;
      }
    }

    public override void StartTask() {
      // With no clan, no request is started and neither Complete nor Error is called here.
      if(this.clanProxy == null || this.clanProxy.Clan == null){
        return;
      }
      
      this.friendListRequest = ContactsManager.CreateGetFriendsListRequest(false);
      this.friendListRequest.TaskCompleted += this.OnFriendsListRequestComplete;
      this.friendListRequest.TaskError += this.OnFriendsListRequestError;
      this.friendListRequest.StartTask();
    }

    private void OnFriendsListRequestComplete(Core.AsyncTasks.IAsyncTask task) {
      // The friends list result is not read here; its completion only gates this step. Each key of
      // the clan's players map is a player id, which is turned into a contact before info is
      // requested.
      this.infoRequest = ContactsManager.CreateGetContactInfoRequest(this.clanProxy.Clan.players.Keys.Select(playerId => {return ContactsManager.GetContactById(playerId);}), true);
      this.infoRequest.TaskCompleted += this.OnInfoRequestComplete;
      this.infoRequest.TaskError += this.OnInfoRequestError;
      this.infoRequest.StartTask();
    }

    private void OnFriendsListRequestError(IAsyncTask task) {
      this.ErrorResult = this.friendListRequest.ErrorResult;
      this.Error();
    }

    private void OnInfoRequestComplete(IAsyncTask task) {
      // Rows follow the enumeration order of the result keys, with no sorting applied.
      this.Controllers = this.infoRequest.Results
        .Keys
          .Select(this.InstantiateFriendEntryController)
          .ToArray();
      this.Complete();
    }

    private void OnInfoRequestError(IAsyncTask task) {
      this.ErrorResult = this.infoRequest.ErrorResult;
      this.Error();
    }

    private FriendEntryUIController InstantiateFriendEntryController(Contact contact) {
      FriendEntryUIController controller;
      if (this.template != null) {
        controller = GameObject.Instantiate(this.template.gameObject).GetComponent<FriendEntryUIController>();
      } else {
        controller = AssetManager.Instance.Instantiate<GameObject>("FriendsListInsertContainer").GetComponent<FriendEntryUIController>();
      }
      // Clan member rows are set to show each player's clan rank before the contact is bound.
      controller.ContactRenderer.SetShowClanRank(true, false);
      controller.Initialize(contact);
      return controller;
    }

    IFriendListRequest friendListRequest;
    ContactInfoRequest infoRequest;

    ClanProxy clanProxy;

    FriendEntryUIController template;
  }
}
