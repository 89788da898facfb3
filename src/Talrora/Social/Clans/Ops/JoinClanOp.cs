using System.Collections.Generic;
using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Joins an open clan or asks to join one that needs approval; the result's "status" is "joined" or "requested".</summary>
	public class JoinClanOp : GsApiTask<IDictionary<string, object>>
	{
		public JoinClanOp(Clan clan, IDictionary<string, object> joinData) : base(clan.join, joinData) { }
	}
}
