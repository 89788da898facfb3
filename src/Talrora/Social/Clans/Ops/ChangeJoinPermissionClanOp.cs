using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Changes who may join the clan (open, approval, invite).</summary>
	public class ChangeJoinPermissionClanOp : GsApiTask<JoinPermission>
	{
		public ChangeJoinPermissionClanOp(Clan clan, JoinPermission permission) : base(clan.changeJoinPermission, permission) { }
	}
}
