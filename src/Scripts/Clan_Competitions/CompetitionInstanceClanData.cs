/*
 * Holds one clan's data for a competition: its time window, league, a player table keyed by string
 * and an optional finalization result. The constructor reads each part from a map, and ToMap
 * writes them under the same keys. ToMap leaves out default times, an empty league, an empty
 * player table and a missing result. CurrentScore is worked out from the player entries and is not
 * stored.
 */
using Core.JSON;
using Core.Utils;
using Core;
using gs.data;
using gs;
using System.Collections.Generic;
using System;

namespace Talrora.Social.Competitions
{
    public class CompetitionInstanceClanData : IMappable
    {
        private const string START_TIME_PATH        = "starttime";
        private const string END_TIME_PATH          = "endtime";
        private const string LEAGUE_PATH            = "league";
        private const string PLAYERS_PATH           = "players";
        private const string FINALIZATION_RESULTS_PATH  = "finalizationresult";

        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public string League { get; private set; }
        public Dictionary<string, CompetitionInstancePlayerData> Players { get; private set; }
        public FinalizationResult FinalizationResult { get; private set; }

        public bool Dirty { get; set; }


        /// <summary>
        /// Sums Points over every player entry on each read. With players at 10, 0 and 25 it
        /// returns 35, and with no players it returns 0.
        /// </summary>
        public int CurrentScore
        {
            get
            {
                int total = 0;


                foreach(var player in Players.Values)
                {
                    total += player.Points;
                }

                return total;
            }
        }


        public CompetitionInstanceClanData(object data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }


            if(Data.As(data) as IDictionary<string, object> == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            StartTime = GSUtils.Opt(data, START_TIME_PATH, DateUtils.FromTimestampMS);
            EndTime = GSUtils.Opt(data, END_TIME_PATH, DateUtils.FromTimestampMS);
            League = Data.Opt<string>(data, LEAGUE_PATH);
            // Each player entry goes through the CompetitionInstancePlayerData constructor; an
            // absent players key gives an empty dictionary, so CurrentScore can iterate without a
            // null check.
            Players = GSUtils.OptDictionary(data, PLAYERS_PATH, x => new CompetitionInstancePlayerData(x), new Dictionary<string, CompetitionInstancePlayerData>());

            // The result is built only when its key is present, so otherwise FinalizationResult
            // stays null and ToMap omits it.
            if(Data.Has(data, FINALIZATION_RESULTS_PATH))
            {
                FinalizationResult = new FinalizationResult(Data.Get<object>(data, FINALIZATION_RESULTS_PATH));
            }
        }

        public IDictionary<string, object> ToMap()
        {
            var mapRoot = Data.Obj();

            if(StartTime != default(DateTime)) Data.Set(mapRoot, START_TIME_PATH, DateUtils.ToTimestampMS(StartTime));
            if(EndTime != default(DateTime)) Data.Set(mapRoot, END_TIME_PATH, DateUtils.ToTimestampMS(EndTime));
            GSUtils.Set(mapRoot, LEAGUE_PATH, League, string.IsNullOrEmpty);
            // The player table is written only when its map is non-empty.
            GSUtils.Set(mapRoot, PLAYERS_PATH, Players.ToMap(), DictionaryUtils.IsNullOrEmpty);
            if(FinalizationResult != null) Data.Set(mapRoot, FINALIZATION_RESULTS_PATH, FinalizationResult.ToMap());

            return mapRoot;
        }
    }
}
