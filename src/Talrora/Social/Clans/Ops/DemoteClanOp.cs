using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Lowers a member to a lower rank.</summary>
	public class DemoteClanOp : GsApiTask<string, Rank>
	{
		public DemoteClanOp(Clan clan, string playerId, Rank rank) : base(clan.demotePlayer, playerId, rank) { }
	}
}
