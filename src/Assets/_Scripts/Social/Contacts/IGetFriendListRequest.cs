using System.Collections.Generic;

using gs;

using Core.AsyncTasks;

namespace Talrora.Social.Contacts
{
	/// <summary>
	/// Interface used to track when an async request gets friend lists from backing
	/// services is completed
	/// </summary>
	public interface IFriendListRequest : IAsyncTask
	{
		/// <summary>
		/// Exposed as ICollection, so callers get no ordering or index access.
		/// </summary>
		ICollection<Contact> Friends { get; }

		APIError ErrorResult { get; }
	}
}
