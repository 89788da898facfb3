/*
 * Wraps a clan description change as a GsApiTask that takes one string argument.
 */
using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Changes the clan's description.</summary>
	public class ChangeDescriptionClanOp : GsApiTask<string>
	{
		/// <summary>
		/// The call is bound to the given clan instance.
		/// </summary>
		public ChangeDescriptionClanOp(Clan clan, string description) : base(clan.changeDescription, description) { }
	}
}
