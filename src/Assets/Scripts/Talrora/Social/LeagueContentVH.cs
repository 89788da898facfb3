/*
 * Fills the league panel. UpdateView orders the league definitions and passes each one to the next
 * LeagueInfoVH slot, flagging the one whose id matches the client's league. The leaderboard button
 * broadcasts a request to open the global leaderboard.
 */
using Talrora.UI;
using Talrora.Utils;
using Talrora.Social.Competitions;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.Social
{
    public class LeagueContentVH : MonoBehaviour
    {
        public const string ASSET_ID = "SocialCompetition_BadgesPanel";

        [SerializeField]
        public MenuTransition menuTransition;

        [SerializeField]
        private LeagueInfoVH[] leagueInfo;

        [SerializeField]
        private VelvoVikUIButton leaderboardButton;

        public void UpdateView(Dictionary<string, LeagueDef> leagues, string clientLeagueId)
        {
            var c = 0;

            // Sort our leagues by the last character of their id, then set their data.
            var sortedLeagues = leagues.Keys.OrderBy(x => x[x.Length - 1]);

            // Only the final character decides the order, so ids ending in 1, 2 and 3 fill slots
            // 0, 1 and 2. Leagues beyond the slot count are ignored, and unused slots keep
            // whatever they showed before.
            foreach (var leagueId in sortedLeagues)
            {
                if (c >= leagueInfo.Length)
                {
                    break;
                }

                leagueInfo[c].UpdateView(leagues[leagueId], leagueId == clientLeagueId);
                ++c;
            }
        }

        public void OnGlobalLeaderboardPressed()
        {
            Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_OPEN_LEADERBOARD_PRESSED", null);
        }
    }
}
