using gs;
using Talrora.AsyncTasks;

namespace Talrora.Social.Identity.Ops
{
	/// <summary>Changes the image (avatar) other players see.</summary>
	public class ChangeDisplayImageOp : GsApiTask<string>
	{
		public ChangeDisplayImageOp(string displayImage) : base(GS.Api.IdentityManager.changeDisplayImage, displayImage) { }
	}
}
