using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Declines a player's request to join the clan.</summary>
	public class DeclineClanOp : GsApiTask<string>
	{
		public DeclineClanOp(Clan clan, string playerId) : base(clan.declinePlayer, playerId) { }
	}
}
