using gs;
using Talrora.AsyncTasks;

namespace Talrora.Social.Identity.Ops
{
	/// <summary>Asks for a password reset of a game account; the reset code goes to the account player's inbox.</summary>
	public class ResetPasswordOp : GsApiTask<string>
	{
		public ResetPasswordOp(string accountName) : base(GS.Api.IdentityManager.resetPassword, accountName) { }
	}
}
