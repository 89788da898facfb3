using gs;
using Talrora.AsyncTasks;

namespace Talrora.Social.Identity.Ops
{
	/// <summary>Logs in to a game account: its player becomes the acting user.</summary>
	public class LoginOp : GsApiTask<string, string>
	{
		public LoginOp(string accountName, string password) : base(GS.Api.IdentityManager.login, accountName, password) { }
	}
}
