using System.Collections.Generic;
using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Accepts a player's request to join the clan.</summary>
	public class AcceptClanOp : GsApiTask<string, IDictionary<string, object>>
	{
		public AcceptClanOp(Clan clan, string playerId, IDictionary<string, object> acceptData) : base(clan.acceptPlayer, playerId, acceptData) { }
	}
}
