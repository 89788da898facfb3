using System.Collections.Generic;

using gs;

using Core.AsyncTasks;

namespace Talrora.Social.Inbox
{
	/// <summary>
	/// Interface used to track when an async request for inbox messages is completed
	/// </summary>
	public interface IGetInboxMessagesRequest : IAsyncTask
	{
		/// <summary>
		/// Typed as List rather than ICollection, so callers can index messages directly.
		/// </summary>
		List<InboxMessage> Messages { get; }
		APIError ErrorResult { get; }
	}
}
