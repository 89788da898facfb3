using gs;
using Talrora.AsyncTasks;

namespace Talrora.Social.Identity.Ops
{
	/// <summary>The player's friends from the game server: {friends:[{id}]}.</summary>
	public class GetFriendsOp : GsApiTask
	{
		public GetFriendsOp() : base(GS.Api.IdentityManager.getFriends) { }
	}
}
