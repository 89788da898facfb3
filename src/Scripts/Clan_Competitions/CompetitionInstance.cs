/*
 * Holds one competition's record read from a map, along with a ClanInfo table keyed by string, and
 * writes it back through ToMap. The constructor and ToMap share the same path constants. Times are
 * stored as millisecond timestamps and converted through DateUtils in both directions. ToMap
 * leaves out a default time, an empty string and an empty points or clans map instead of writing
 * them.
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
    public class CompetitionInstance : IMappable
    {
        /// <summary>
        /// Per-clan entry of the competition, keyed by string in Clans; it carries only a points
        /// score.
        /// </summary>
        public class ClanInfo : IMappable
        {
            private const string POINTS_PATH            = "points";
            public ScoreEntry Points { get; private set; }

            public bool Dirty { get; set; }

            public ClanInfo(object data)
            {
                if(data == null)
                {
                    throw new ArgumentNullException("data");
                }

                if(Data.As(data) as IDictionary<string, object> == null)
                {
                    throw new ArgumentException("data is not a map", "data");
                }


                // A missing points key is replaced by an empty dictionary, so a ScoreEntry is
                // still built and Points is set even when the clan map has no points.
                Points = new ScoreEntry(Data.Opt<object>(data, POINTS_PATH, new Dictionary<string, object>()));
            }

            public IDictionary<string, object> ToMap()
            {
                var rootObj = Data.Obj();
                // The IsNullOrEmpty predicate passed to GSUtils.Set marks an empty points map as a
                // value not to write.
                GSUtils.Set(rootObj, POINTS_PATH, Points.ToMap(), DictionaryUtils.IsNullOrEmpty);
                
                return rootObj;
            }
        }

        private const string ID_PATH                = "id";
        private const string LAST_UPDATE_PATH       = "lastupdate";
        private const string LEAGUE_PATH            = "league";
        private const string LEADERBOARD_PATH       = "leaderboard";
        private const string START_TIME_PATH        = "starttime";
        private const string END_TIME_PATH          = "endtime";
        private const string CLANS_PATH             = "clans";

        public string Id { get; private set; }
        public DateTime LastUpdate { get; private set; }
        public string League { get; private set; }
        public string Leaderboard { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public Dictionary<string, ClanInfo> Clans { get; private set; }


        public bool Dirty { get; set; }

        public CompetitionInstance(object data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }

            if(Data.As(data) as IDictionary<string, object> == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            Id = Data.Get<string>(data, ID_PATH);
            // LastUpdate, StartTime and EndTime are parsed from milliseconds through
            // DateUtils.FromTimestampMS, the reverse of the ToTimestampMS calls in ToMap.
            LastUpdate = GSUtils.Opt(data, LAST_UPDATE_PATH, DateUtils.FromTimestampMS);
            League = Data.Opt<string>(data, LEAGUE_PATH);
            Leaderboard = Data.Opt<string>(data, LEADERBOARD_PATH);
            StartTime = GSUtils.Opt(data, START_TIME_PATH, DateUtils.FromTimestampMS);
            EndTime = GSUtils.Opt(data, END_TIME_PATH, DateUtils.FromTimestampMS);
            // Each clan entry is built by the ClanInfo constructor, which throws on a null or
            // non-map entry; an absent clans key gives an empty dictionary.
            Clans = GSUtils.OptDictionary(data, CLANS_PATH, x => new ClanInfo(x), new Dictionary<string, ClanInfo>());
        }

        public IDictionary<string, object> ToMap()
        {
            var rootObj = Data.Obj();
            Data.Set(rootObj, ID_PATH, Id);
            // default(DateTime) counts as unset here and for the start and end times, so such a
            // time is left out of the map.
            if(LastUpdate != default(DateTime)) Data.Set(rootObj, LAST_UPDATE_PATH, DateUtils.ToTimestampMS(LastUpdate));
            GSUtils.Set(rootObj, LEAGUE_PATH, League, string.IsNullOrEmpty);
            GSUtils.Set(rootObj, LEADERBOARD_PATH, Leaderboard, string.IsNullOrEmpty);
            if(StartTime != default(DateTime)) Data.Set(rootObj, START_TIME_PATH, DateUtils.ToTimestampMS(StartTime));
            if(EndTime != default(DateTime)) Data.Set(rootObj, END_TIME_PATH, DateUtils.ToTimestampMS(EndTime));
            // Clans is turned into a map with ToMap and dropped when that map is empty, as with a
            // competition that has no clans yet.
            GSUtils.Set(rootObj, CLANS_PATH, Clans.ToMap(), DictionaryUtils.IsNullOrEmpty);

            return rootObj;
        }
    }
}
