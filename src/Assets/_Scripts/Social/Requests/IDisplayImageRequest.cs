using gs;

using Core.AsyncTasks;

using UnityEngine;

namespace Talrora.Social.Requests
{
	/// <summary>
	/// Iterface used to track when an async request for the display
	/// image is completed.  The behaviour for retrieving this texture
	/// will depend upon whether the user is FB, LANVANIA or nonconnected, but
	/// the underlying method of this request lives in social service
	/// </summary>
	public interface IDisplayImageRequest : IAsyncTask
	{
		/// <summary>
		/// Typed as the base Texture, so callers cannot assume a Texture2D without casting.
		/// </summary>
		Texture RetrievedTexture { get; }
		APIError ErrorResult { get; }
	}
}
