/*
 * Wraps leaving a clan as a GsApiTask that takes no arguments.
 */
using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Leaves the clan.</summary>
	public class LeaveClanOp : GsApiTask
	{
		public LeaveClanOp(Clan clan) : base(clan.leave) { }
	}
}
