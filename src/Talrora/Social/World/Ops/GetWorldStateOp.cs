using System.Collections.Generic;
using Talrora.AsyncTasks;

namespace Talrora.Social.World.Ops
{
	/// <summary>
	/// NamedAsyncOpTask that downloads another player's world state, for visiting it.
	/// The response holds the world under "state".
	/// </summary>
	public class GetWorldStateOp : NamedAsyncOpTask
	{
		public GetWorldStateOp(string userId)
			: base("GetWorldState", new Dictionary<string, object> { { "userId", userId } })
		{
			UserId = userId;
		}

		public string UserId { get; private set; }
	}
}
