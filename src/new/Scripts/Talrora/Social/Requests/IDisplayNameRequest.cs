/*
 * Async task that exposes a retrieved name string and an APIError result.
 */
using gs;

using Core.AsyncTasks;

namespace Talrora.Social.Requests
{
	public interface IDisplayNameRequest : IAsyncTask
	{
		string RetrievedName { get; }
		APIError ErrorResult { get; }
	}
}
