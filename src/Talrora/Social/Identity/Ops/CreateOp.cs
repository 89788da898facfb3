using gs;
using Talrora.AsyncTasks;

namespace Talrora.Social.Identity.Ops
{
	/// <summary>Creates a game account for the player (name and password), so that other devices can log in to it.</summary>
	public class CreateOp : GsApiTask<string, string>
	{
		public CreateOp(string accountName, string password) : base(GS.Api.IdentityManager.create, accountName, password) { }
	}
}
