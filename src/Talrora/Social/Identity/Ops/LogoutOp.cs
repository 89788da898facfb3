using gs;
using Talrora.AsyncTasks;

namespace Talrora.Social.Identity.Ops
{
	/// <summary>Logs out of the game account: the device's own player becomes the acting user again.</summary>
	public class LogoutOp : GsApiTask
	{
		public LogoutOp() : base(GS.Api.IdentityManager.logout) { }
	}
}
