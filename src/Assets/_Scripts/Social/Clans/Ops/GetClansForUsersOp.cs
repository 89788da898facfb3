/*
 * Asks the server for clans by a set of ids and turns the response into a dictionary of local Clan
 * objects.
 */
using gs;
using gs.data;
using Talrora.AsyncTasks;
using System.Collections.Generic;
using System.Linq;

namespace Talrora.Social.Clans.Ops
{
    public class GetClansForUsersOp : NamedAsyncOpTask
    {
        public GetClansForUsersOp(string[] ids) : base("GetClansForUsers", Data.Obj(new object[] { "ids", ids })) { }

        public Dictionary<string, gs.clan.Clan> ReturnedClans { get; private set; }

        protected override void OnSuccessfulResponse(IDictionary<string, object> response)
        {
            // Every response key is kept. A null value stays null, and any other value must be a
            // map or the cast throws. ReturnedClans is set before the base handling runs.
            ReturnedClans = response.ToDictionary(
                (entry) => entry.Key,
                (entry) => entry.Value == null ? null : GS.Api.ClanManager.createLocal((IDictionary<string, object>)entry.Value)
            );

            base.OnSuccessfulResponse(response);
        }
    }
}
