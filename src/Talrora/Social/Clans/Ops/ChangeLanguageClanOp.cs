/*
 * Wraps a clan language change as a GsApiTask that takes one string argument.
 */
using gs.clan;
using Talrora.AsyncTasks;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Changes the clan's language.</summary>
	public class ChangeLanguageClanOp : GsApiTask<string>
	{
		/// <summary>
		/// The call targets the given clan instance.
		/// </summary>
		public ChangeLanguageClanOp(Clan clan, string language) : base(clan.changeLanguage, language) { }
	}
}
