using gs;
using Talrora.AsyncTasks;

namespace Talrora.Social.Identity.Ops
{
	/// <summary>Changes the name other players see.</summary>
	public class ChangeDisplayNameOp : GsApiTask<string>
	{
		public ChangeDisplayNameOp(string displayName) : base(GS.Api.IdentityManager.changeDisplayName, displayName) { }
	}
}
