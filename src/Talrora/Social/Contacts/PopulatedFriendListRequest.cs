/*
 * Chains two tasks. First it gets the friend list from ContactsManager, cached unless forced. Then
 * it runs a ContactInfoRequest for those friends with the same force flag. A failure of either
 * task goes to Fail.
 */
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using gs;

namespace Talrora.Social.Contacts
{
	/// <summary>The player's friends with their contact info filled in; Friends stays null until it completes.</summary>
	public class PopulatedFriendListRequest : AsyncTask, IFriendListRequest
	{
		private readonly bool force;
		private IFriendListRequest friendListRequest;
		private ContactInfoRequest infoRequest;

		public PopulatedFriendListRequest(bool force) : base(null)
		{
			this.force = force;
		}

		public ICollection<Contact> Friends { get; private set; }

		public APIError ErrorResult { get; private set; }

		public override void StartTask()
		{
			friendListRequest = ContactsManager.CreateGetFriendsListRequest(force);
			friendListRequest.TaskCompleted += OnFriendsLoaded;
			// Handlers are attached before starting, so a completion that happens during StartTask
			// is not missed.
			friendListRequest.TaskError += task => Fail(friendListRequest.ErrorResult);
			friendListRequest.StartTask();
		}

		private void OnFriendsLoaded(IAsyncTask task)
		{
			infoRequest = ContactsManager.CreateGetContactInfoRequest(friendListRequest.Friends, force);
			infoRequest.TaskCompleted += done =>
			{
				// Friends whose info the server did not give are dropped, so Friends can be
				// shorter than the friend list.
				Friends = infoRequest.Results.Keys.ToList();
				Complete();
			};
			infoRequest.TaskError += done => Fail(infoRequest.ErrorResult);
			infoRequest.StartTask();
		}

		private void Fail(APIError error)
		{
			ErrorResult = error;
			// A null error still yields a message.
			AsyncTaskError = new AsyncTaskError(error != null ? error.Message : "Friend list failed", AsyncTaskError.TaskError);
			Error();
		}
	}
}
