/*
 * Builds clan searches as lists of filter expression strings, plus an ordering, a limit and an
 * offset, and runs them as a server API task. Each constructor ends in the four-argument form. A
 * search can be by name and optional region, by one clan id, by an array of ids, or by ready-made
 * filters. Filters refer to each clan document as d and match ids through meta().id ending in
 * 'clan:' plus the id. On success the returned clans go into ClientClanManager's cache, and their
 * ids are exposed through FoundClanIds.
 */
using gs;
using gs.data;
using gs.clan;
using Talrora.AsyncTasks;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrora.DataModel.Clans;
using Talrora.DataModel;
using Talrora.Managers;

namespace Talrora.Social.Clans.Ops
{
    public partial class SearchClanOp : GsApiTask<IList<object>, IList<object>, int, int>
    {
        public SearchClanOp(IList<object> filters, int limit, int offset) : this(filters, CreateDefaultOrdering(), limit, offset) { }
        public SearchClanOp(string name, int limit, int offset = 0) : this(name, Region.unknown, limit, offset) { }
        public SearchClanOp(string name, Region region, int limit, int offset = 0) : this(CreateSearchFilters(name, region), CreateDefaultOrdering(), limit, offset) { }

        /// <summary>
        /// Looks up a single id with limit 1 and no ordering, matching any document id that ends
        /// with 'clan:' followed by clanId.
        /// </summary>
        public SearchClanOp(string clanId) : this(Data.Arr(new object[] { string.Format("meta().id LIKE '%clan:{0}'", clanId) }), new object[0], 1, 0) { }

        /// <summary>
        /// A negative limit means one result per requested id, so four ids with the default -1 give
        /// a limit of 4.
        /// </summary>
        public SearchClanOp(string[] clanIds, int limit = -1, int offset = 0)
            : this(Data.Arr(new object[] { string.Format("ANY id IN {0} SATISFIES meta().id LIKE '%clan:' || id END", JSON.Stringify(clanIds)) }),
                new object[0], limit < 0 ? clanIds.Length : limit, offset)
        { }

        public SearchClanOp(string[] clanIds, IList<object> ordering, int limit, int offset = 0) : this(Data.Arr(new object[] { $"ANY id IN {JSON.Stringify(clanIds)} SATISFIES meta().id LIKE '%clan:' || id END" }), ordering, limit, offset) { }

        public IEnumerable<string> FoundClanIds { get; private set; }

        protected override void Succeed(IDictionary<string, object> successData)
        {
            if (successData != null)
            {
                // Each element is cast to Clan, so any element that is not a Clan throws when the
                // sequence is enumerated. FoundClanIds is a deferred projection over this same
                // sequence and re-enumerates it on every read.
                var clans = Data.Get<IList<object>>(successData, "clans").Cast<Clan>();
                ClientClanManager.CacheClans(clans);
                FoundClanIds = clans.Select((clan) => clan.id);
            }
            else
            {
                FoundClanIds = new string[0];
            }

            base.Succeed(successData);
        }

        public static IList<object> CreateRecommendedFilters(IEnumerable<string> friendIds = null)
        {
            var result = Data.Arr();

            ClanSettingsDef cs = ClanDataManager.ClanSettings;

            StringBuilder playerCriteria = new StringBuilder();
            playerCriteria.Append("d.joinPermission < " + cs.SuggestJoinPermission + " AND ");
            playerCriteria.Append("OBJECT_LENGTH(d.players) BETWEEN " + cs.SuggestMinMembers + " AND " + cs.SuggestMaxMembers + " AND ");
            // Clans with no minLevel pass, and so do clans whose minLevel is at or below the local
            // player's level.
            playerCriteria.Append("[d.data.minLevel is MISSING or d.data.minLevel<=" + PlayerModel.Instance.Level + "] AND ");
            playerCriteria.Append("d.region=0 AND d.language='en' AND ");
            playerCriteria.Append("d.updatedAt >= " + cs.SuggestActivityThreshold.TotalSeconds);
            if (friendIds != null)
            {
                // Leaves out any clan that has one of the given friends as a member: no player key
                // may appear in the friend id array.
                playerCriteria.Append(string.Format(" AND every playerId in OBJECT_NAMES(d.players) SATISFIES ARRAY_CONTAINS({0}, playerId) == false END", gs.data.JSON.Stringify(friendIds.ToArray())));
            }

            result.Add(playerCriteria.ToString());

            return result;
        }

        public static IList<object> CreateSearchFilters(string name, Region region)
        {
            //builds the string ["%", "name", "%"] so that a normal lookup goes as % name % which searches for any and all results which could match the query
            StringBuilder nameSearch = new StringBuilder();
            nameSearch.Append("\"");
            // Splitting on null breaks the name at whitespace. Each word gets a leading %, and its
            // backslashes and double quotes are escaped. For example, Red Fox becomes "%Red%Fox%",
            // which after lowercasing matches names that contain red followed later by fox.
            foreach (var word in name.Split((char[])null))
            {
                nameSearch.Append('%');
                nameSearch.Append(word.Replace("\\", "\\\\").Replace("\"", "\\\""));
            }

            nameSearch.Append("%\"");

            var lowerName = nameSearch.ToString().ToLower();
            var filters = Data.Arr(
                "d.joinPermission < 2",
                "lower(d.name) like " + lowerName,
                "OBJECT_LENGTH(d.players)!=0"
            );

            if (region != Region.unknown)
            {
                // The region is compared by its integer value and is added only when a region was
                // given.
                filters.Add(string.Format("d.region = {0}", (int)region));
            }

            return filters;
        }

        static IList<object> CreateDefaultOrdering()
        {
            // Puts clans with the most players first.
            return Data.Arr("poly_length(d.players) desc");
        }
    }
}
