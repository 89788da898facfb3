using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Raises a member to a higher rank.</summary>
	public class PromoteClanOp : GsApiTask<string, Rank>
	{
		public PromoteClanOp(Clan clan, string playerId, Rank rank) : base(clan.promotePlayer, playerId, rank) { }
	}
}
