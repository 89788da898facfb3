/*
 * Builds sorted friend entry controllers as a two-stage async task. It requests the friends list,
 * then requests contact info for every returned friend. Once info arrives it instantiates one
 * entry per contact, sorted by player level and then city name, and completes. A failure in either
 * stage stores that request's error in ErrorResult and fails the task. Dispose detaches both
 * requests and destroys the created entries, so the owning controller must call it before
 * discarding the task.
 */
namespace Talrora.Social {
  using Talrora.Social.Contacts;
  using Core.AsyncTasks;
  using gs;
  using System.Linq;
  using Talrora.GameStates.World.UI.Social.Friends;
  using UnityEngine;
  using System;
  using System.Collections.Generic;
  using Core.AssetManager;

  public class FriendsRenderTask : AsyncTask, IDisposable {
    public APIError   ErrorResult { get; private set; }

    public FriendEntryUIController[]    Controllers { get; private set; }

    public FriendsRenderTask(FriendEntryUIController template = null) : base(null) {
      this.template = template;

      if (template != null)
      {
        // The template remains in the scene as the prototype for clones, so it is hidden.
        template.gameObject.SetActive(false);
      }
    }

    public void Dispose() {
      this.template = null;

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
        // Entries already destroyed compare equal to null in Unity and are skipped.
        foreach (var controller in this.Controllers.Where(x => x != null)) {
          UnityEngine.Object.Destroy(controller.gameObject);
        }
        this.Controllers = null;
      }
    }
    
    public override void StartTask() {
      this.friendListRequest = ContactsManager.CreateGetFriendsListRequest(false);
      this.friendListRequest.TaskCompleted += this.OnFriendsListRequestComplete;
      this.friendListRequest.TaskError += this.OnFriendsListRequestError;
      this.friendListRequest.StartTask();
    }

    private void OnFriendsListRequestComplete(Core.AsyncTasks.IAsyncTask task) {
      // The friends are copied into a list, giving the info request a fixed collection.
      ICollection<Contact> allContacts = this.friendListRequest.Friends.ToList();
      this.infoRequest = ContactsManager.CreateGetContactInfoRequest(allContacts, false);
      this.infoRequest.TaskCompleted += this.OnInfoRequestComplete;
      this.infoRequest.TaskError += this.OnInfoRequestError;
      this.infoRequest.StartTask();
    }

    private void OnFriendsListRequestError(IAsyncTask task) {
      this.ErrorResult = this.friendListRequest.ErrorResult;
      this.Error();
    }

    private void OnInfoRequestComplete(IAsyncTask task) {
      // Highest level first, with ties ordered by city name; for example, levels 12 "B", 30 "C",
      // 12 "A" become 30 "C", 12 "A", 12 "B".
      this.Controllers = this.infoRequest.Results
          .Keys
            .OrderByDescending(x => x.Info.PlayerInfo.PlayerLevel)
            .ThenBy(x => x.Info.PlayerInfo.CityName)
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
        // Without a template, the entry is instantiated from the named asset instead.
        controller = AssetManager.Instance.Instantiate<GameObject>("FriendsListInsertContainer").GetComponent<FriendEntryUIController>();
      }
      controller.Initialize(contact);
      return controller;
    }

    IFriendListRequest      friendListRequest;
    ContactInfoRequest      infoRequest;

    FriendEntryUIController template;
  }
}
