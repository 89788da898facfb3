/*
 * Serves an already-known friend collection through the friend-list request interface, reporting
 * no error.
 */
using Core.AsyncTasks;
using System.Collections.Generic;

namespace Talrora.Social.Contacts
{
	public class CachedFriendListRequest : AsyncTask, IFriendListRequest
	{
		public CachedFriendListRequest(ICollection<Contact> friends)
			: base(null)
		{
			Friends = friends;
		}
		
		#region IFriendListRequest

		public ICollection<Contact> Friends { get; private set; }
		
		public gs.APIError ErrorResult
		{
			get
			{
				return null;
			}
		}
		
		#endregion

		#region IAsyncResultWithInitialization

		public override void StartTask()
		{
			// Friends was set in the constructor, so starting the task completes it at once.
			Complete();
		}

		#endregion
	}
}
