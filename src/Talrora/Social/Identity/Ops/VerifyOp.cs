using gs;
using Talrora.AsyncTasks;

namespace Talrora.Social.Identity.Ops
{
	/// <summary>Tells whether a game account name is taken: {exists}.</summary>
	public class VerifyOp : GsApiTask<string>
	{
		public VerifyOp(string accountName) : base(GS.Api.IdentityManager.verify, accountName) { }
	}
}
