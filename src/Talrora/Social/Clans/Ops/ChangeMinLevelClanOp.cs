using System.Collections.Generic;
using gs.clan;
using gs.data;
using Talrora.AsyncTasks;
using Talrora.Managers;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Changes the minimum player level to join the clan (its data's minLevel).</summary>
	public class ChangeMinLevelClanOp : GsApiTask<IDictionary<string, object>>
	{
		public ChangeMinLevelClanOp(Clan clan, int minLevel) : base(clan.updateData, Data.Obj(ClanServerKeys.MIN_LEVEL, minLevel)) { }
	}
}
