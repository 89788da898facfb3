/*
 * Reads a clan's competition state from the clan's data map into typed properties, and ToMap
 * writes that state back as a fresh map. The constructor rejects null or non-map input, falls back
 * to a default for each missing section, and records whether the raw map was empty.
 * CompetitionHistory and PreviousCompetition are recomputed from Competitions on every read.
 */
using gs;
using gs.data;
using gs.clan;
using Core;
using System.Collections.Generic;
using System.Linq;
using Talrora.Social.Clans;
using Core.JSON;
using Core.Utils;

namespace Talrora.Social.Competitions {
    public class ClanCompetitionsData : IMappable
    {
        public const string CLAN_DATA_PATH = "competitions";
        private const string LEAGUE_PATH = "league";
        private const string CURRENT_LOBBY_PATH = "currentlobby";
        private const string CURRENT_COMPETITION_PATH = "currentcompetition";
        private const string COMPETITIONS_PATH = "competitions";
        private const string UNSTARTED_TASKS_PATH = "unstartedtasks";
        
        /// <summary>
        /// If the clan data has no competitions entry, an empty map is used, so IsEmpty is true and
        /// every property takes its default.
        /// </summary>
        public ClanCompetitionsData(Clan clan) : this(Data.Opt<object>(clan.data, CLAN_DATA_PATH, new Dictionary<string, object>()))
        {

        }

        public ClanCompetitionsData(object data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }

            if(Data.As(data) == null)
            {
                throw new System.ArgumentException("data is not a map", "data");
            }

            // IsEmpty looks at the raw map, not the parsed values, so it stays true even though
            // League still defaults to "league-1".
            IsEmpty = Data.As(data).Count == 0;

            this.League = Data.Opt<string>(data, LEAGUE_PATH, "league-1");
            // Missing sections leave CurrentLobby and CurrentCompetition null, and Competitions
            // and UnstartedTasks as empty dictionaries.
            this.CurrentLobby = GSUtils.Opt<object, LobbyClanData>(data, CURRENT_LOBBY_PATH, (x) => { return new LobbyClanData(x); }, null);
            this.CurrentCompetition = Data.Opt<string>(data, CURRENT_COMPETITION_PATH, null);
            this.Competitions = GSUtils.OptDictionary<CompetitionInstanceClanData>(data, COMPETITIONS_PATH, (x) => { return new CompetitionInstanceClanData(x); }, new Dictionary<string, CompetitionInstanceClanData>());

            this.UnstartedTasks = GSUtils.OptDictionary<TaskDef[]>(data, UNSTARTED_TASKS_PATH, (x) => { return GSUtils.ToArray<TaskDef>(x,
                (y) => { return new TaskDef(y); }); },
                new Dictionary<string, TaskDef[]>());
        }

        public bool IsEmpty
        {
            get;
            private set;
        }

        /// <summary>
        /// The league the player is currently in
        /// </summary>
        public string League
        {
            get;
            private set;
        }

        /// <summary>
        /// The current lobby data
        /// </summary>
        public LobbyClanData CurrentLobby
        {
            get;
            private set;
        }

        /// <summary>
        /// The current competition id
        /// </summary>
        public string CurrentCompetition
        {
            get;
            private set;
        }
        /// <summary>
        /// The previous competition id
        /// </summary>
        public string PreviousCompetition
        {
            get
            {
                // Takes competition ids newest first and drops only a leading run equal to
                // CurrentCompetition. With history c3, c2, c1 and current c3, the result is c2.
                // With current c2 the result is c3, and an empty history gives null.
                return CompetitionHistory.Select((kvp) => kvp.Key).SkipWhile((x) => x == CurrentCompetition).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the competitions data by competition id.
        /// </summary>
        /// <value>The competitions data.</value>
        public Dictionary<string, CompetitionInstanceClanData> Competitions
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns a list of competitions ordered by EndTime descending
        /// </summary>
        public IEnumerable<KeyValuePair<string, CompetitionInstanceClanData>> CompetitionHistory
        {
            get
            {
                // Sorted again on every read from the dictionary's current contents.
                return this.Competitions.OrderByDescending((kvp) => kvp.Value.EndTime);
            }
        }

        /// <summary>
        /// A dictionary of competitions and the tasks that they need to start.
        /// </summary>
        /// <value>The unstarted tasks.</value>
        public Dictionary<string, TaskDef[]> UnstartedTasks
        {
            get;
            private set;
        }

        /// <summary>
        /// Nothing in this class reads or sets Dirty.
        /// </summary>
        public bool Dirty { get; set; }

        public IDictionary<string, object> ToMap()
        {
            var map = Data.Obj();
            map.Set(LEAGUE_PATH, League, string.IsNullOrEmpty);
            map.Set(CURRENT_LOBBY_PATH, CurrentLobby.ToMapOrNull(), ObjectUtils.IsNull);
            map.Set(CURRENT_COMPETITION_PATH, CurrentCompetition, string.IsNullOrEmpty);
            // The literal "competitions" is the same as COMPETITIONS_PATH, so this key matches the
            // one the constructor reads.
            map.Set("competitions", this.Competitions.ToMap(), DictionaryUtils.IsNullOrEmpty);
            map.Set(UNSTARTED_TASKS_PATH, UnstartedTasks.ToListMap(), DictionaryUtils.IsNullOrEmpty);

            return map;
        }
    }

}
