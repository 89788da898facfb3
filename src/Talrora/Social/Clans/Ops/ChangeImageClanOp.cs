using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Changes the clan's badge (its serialized display image).</summary>
	public class ChangeImageClanOp : GsApiTask<string>
	{
		public ChangeImageClanOp(Clan clan, string image) : base(clan.changeImage, image) { }
	}
}
