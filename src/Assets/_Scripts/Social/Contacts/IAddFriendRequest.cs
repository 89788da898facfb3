using System.Collections.Generic;

using gs;

using Core.AsyncTasks;

namespace Talrora.Social.Contacts
{
	/// <summary>
	/// Interface used to track when an async request that adds a friend through backing
	/// services is completed
	/// </summary>
	public interface IAddFriendRequest : IAsyncTask
	{
		/// <summary>
		/// Values are typed as System.Object, so callers must cast each entry themselves.
		/// </summary>
		IDictionary<string, System.Object> Result { get; }

		APIError ErrorResult { get; }
	}
}
