using System.Collections.Generic;
using gs;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Creates a clan led by the player, with its name and initial clan data.</summary>
	public partial class CreateClanOp
	{
		public CreateClanOp(string name, IDictionary<string, object> clanData) : base(GS.Api.ClanManager.create, name, clanData) { }
	}
}
