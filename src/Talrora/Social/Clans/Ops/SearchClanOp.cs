using System.Collections.Generic;
using gs;

namespace Talrora.Social.Clans.Ops
{
	/// <summary>Finds clans matching the server-side filters, in the given ordering, one page at a time.</summary>
	public partial class SearchClanOp
	{
		public SearchClanOp(IList<object> filters, IList<object> ordering, int limit, int offset) : base(GS.Api.ClanManager.search, filters, ordering, limit, offset) { }
	}
}
