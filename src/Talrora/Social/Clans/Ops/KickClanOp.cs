using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Removes a member from the clan.</summary>
	public class KickClanOp : GsApiTask<string>
	{
		public KickClanOp(Clan clan, string playerId) : base(clan.kickPlayer, playerId) { }
	}
}
