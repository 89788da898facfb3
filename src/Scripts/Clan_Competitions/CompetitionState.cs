/*
 * Keeps a player's competition state as typed fields backed by one shared map passed to the
 * constructor. The constructor parses every field once from that map. After that, each property
 * setter updates its field and writes the converted value straight back into the same map.
 * Assigning a field directly, as the constructor does, leaves the map untouched. Sync clears the
 * task choices once any choice can no longer be resolved, and FinalizeCompetition records the
 * cached competition's id and sets the finalized flag.
 */
using Core.JSON;
using Core.Utils;
using Core;
using gs;
using System.Collections.Generic;
using System.Linq;
using System;
using Talrora.DataModel;
using gs.data;

namespace Talrora.Social.Competitions
{
    public class CompetitionState
    {
        public const string STATE_PATH              = "CompetitionState";

        private const string FETCH_TS_PATH = "fetchts";
        private const string CACHED_DATA_PATH = "cacheddata";
        private const string TASK_PROGRESS_ANCHOR_PATH = "taskprogressanchor";
        private const string TASK_COOLDOWN_PATH = "taskcooldown";
        private const string LAST_VIEWED_POINTS_PATH = "lastviewedpoints";
        private const string TASKS_CHOICES_PATH = "taskchoices";
        private const string TRASHED_TASKS_PATH = "trashedtasks";
        private const string FINALIZED_PATH = "finalized";
        private const string COLLECTED_LEAGUE_REWARDS_PATH = "collectedleaguerewards";
        private const string LEAGUE_REWARDS_PATH = "leaguerewards";
        private const string COLLECTED_CHECKPOINT_REWARDS_PATH = "collectedcheckpointrewards";
        private const string CHECKPOINT_REWARDS_PATH = "checkpointrewards";
        private const string FINALIZED_COMP_PATH = "finalizedcompetitions";

        /// <summary>
        /// The caller's map object itself is kept, not a copy, so each setter changes it in place
        /// and any other holder of that object sees the change.
        /// </summary>
        private object                              data;
        private DateTime                            fetchTs;
        private CompetitionInstance                 cachedData;
        private long                                taskProgressAnchor;
        private DateTime                            taskCooldown;
        private IDictionary<string, int>            lastViewedPoints;
        private Task[]                              taskChoices;
        private string[]                            trashedTasks;
        private bool                                finalized;
        private bool                                collectedLeagueRewards;
        private LootEntry[]                         leagueRewards;
        private bool                                collectedCheckpointRewards;
        private LootEntry[][]                       checkpointRewards;
        private string[]                            finalizedCompetitions;


        /// <summary>
        /// Times are held as DateTime here and stored in the map as millisecond timestamps through
        /// DateUtils; the constructor converts back the same way.
        /// </summary>
        public DateTime FetchTs
        {
            get
            {
                return fetchTs;
            }
            set
            {
                fetchTs = value;
                Data.Set(data, FETCH_TS_PATH, DateUtils.ToTimestampMS(fetchTs));
            }
        }


        public CompetitionInstance CachedData
        {
            get
            {
                return cachedData;
            }
            set
            {
                cachedData = value;
                // A null CachedData turns into null through ToMapOrNull, and both null and an
                // empty map are marked by the predicate as values GSUtils.Set should not write.
                GSUtils.Set(data, CACHED_DATA_PATH, cachedData.ToMapOrNull(), DictionaryUtils.IsNullOrEmpty);
            }
        }


        public long TaskProgressAnchor
        {
            get
            {
                return taskProgressAnchor;
            }
            set
            {
                taskProgressAnchor = value;
                Data.Set(data, TASK_PROGRESS_ANCHOR_PATH, taskProgressAnchor);
            }
        }


        public DateTime TaskCooldown
        {
            get
            {
                return taskCooldown;
            }
            set
            {
                taskCooldown = value;
                Data.Set(data, TASK_COOLDOWN_PATH, DateUtils.ToTimestampMS(taskCooldown));
            }
        }

        public Task[] TaskChoices
        {
            get
            {
                return taskChoices;
            }
            set
            {
                taskChoices = value;
                // TaskChoices, TrashedTask, LeagueRewards and FinalizedCompetitions are passed to
                // Data.Set with no skip predicate, unlike the fields written through GSUtils.Set.
                Data.Set(data, TASKS_CHOICES_PATH, taskChoices.ToMappedArray());
            }
        }

        /// <summary>
        /// The property is named TrashedTask, but its field and key hold an array of task id
        /// strings.
        /// </summary>
        public string[] TrashedTask
        {
            get
            {
                return trashedTasks;
            }
            set
            {
                trashedTasks = value;
                Data.Set(data, TRASHED_TASKS_PATH, trashedTasks);
            }
        }


        public IDictionary<string, int> LastViewedPoints
        {
            get
            {
                return lastViewedPoints;
            }
            set
            {
                lastViewedPoints = value;
                GSUtils.Set(data, LAST_VIEWED_POINTS_PATH, lastViewedPoints.ToMapOrNull(), DictionaryUtils.IsNullOrEmpty);
            }
        }


        public bool Finalized
        {
            get
            {
                return finalized;
            }
            set
            {
                finalized = value;
                // false.Equals marks false as a value not to write, and the constructor reads an
                // absent key back as false, so the flag keeps its value across a save and load;
                // the two collected flags follow the same pattern.
                GSUtils.Set(data, FINALIZED_PATH, finalized, false.Equals);
            }
        }


        public bool CollectedLeagueRewards
        {
            get
            {
                return collectedLeagueRewards;
            }
            set
            {
                collectedLeagueRewards = value;
                GSUtils.Set(data, COLLECTED_LEAGUE_REWARDS_PATH, collectedLeagueRewards, false.Equals);
            }
        }


        public LootEntry[] LeagueRewards
        {
            get
            {
                return leagueRewards;
            }
            set
            {
                leagueRewards = value;
                Data.Set(data, LEAGUE_REWARDS_PATH, leagueRewards.ToMappedArray());
            }
        }



        public bool CollectedCheckpointRewards
        {
            get
            {
                return collectedCheckpointRewards;
            }
            set
            {
                collectedCheckpointRewards = value;
                GSUtils.Set(data, COLLECTED_CHECKPOINT_REWARDS_PATH, collectedCheckpointRewards, false.Equals);
            }
        }


        public LootEntry[][] CheckpointRewards
        {
            get
            {
                return checkpointRewards;
            }
            set
            {
                checkpointRewards = value;
                // Each inner reward array is mapped on its own, giving an array of arrays. Select
                // is called on the value, so assigning null throws ArgumentNullException.
                GSUtils.Set(data, CHECKPOINT_REWARDS_PATH, checkpointRewards.Select(x => x.ToMappedArray()).ToArray(), ArrayUtils.IsNullOrEmpty);
            }
        }


        public string[] FinalizedCompetitions
        {
            get
            {
                return finalizedCompetitions;
            }
            set
            {
                finalizedCompetitions = value;
                Data.Set(data, FINALIZED_COMP_PATH, finalizedCompetitions);
            }
        }

        /// <summary>
        /// Any key missing from the map falls back to a default or to what the GSUtils helper
        /// returns, so a fresh empty map is valid input.
        /// </summary>
        public CompetitionState(object data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }

            if(Data.As(data) as IDictionary<string, object> == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            // The map is stored before parsing so that the catch below can reset the choices
            // through the TaskChoices setter, which writes into it.
            this.data = data;

            fetchTs = GSUtils.Opt(data, FETCH_TS_PATH, DateUtils.FromTimestampMS);
            taskProgressAnchor = Data.Opt<long>(data, TASK_PROGRESS_ANCHOR_PATH, 0);
            cachedData = GSUtils.Opt(data, CACHED_DATA_PATH, x => new CompetitionInstance(x));
            taskCooldown = GSUtils.Opt(data, TASK_COOLDOWN_PATH, DateUtils.FromTimestampMS);
            lastViewedPoints = GSUtils.OptDictionary(data, LAST_VIEWED_POINTS_PATH, ObjectUtils.ChangeType<int>, new Dictionary<string, int>());

            // If reading the stored choices throws ArgumentException, the choices become an empty
            // array, and through the setter the stored entry is overwritten with it too.
            try
            {
                taskChoices = GSUtils.OptArray(data, TASKS_CHOICES_PATH, x => new Task(x), new Task[0]);
            }
            catch(ArgumentException)
            {
                TaskChoices = new Task[] { };
            }

            trashedTasks = GSUtils.OptArray(data, TRASHED_TASKS_PATH, x => (string)x, new string[0]);
            finalized = Data.Opt(data, FINALIZED_PATH, false);
            collectedLeagueRewards = Data.Opt(data, COLLECTED_LEAGUE_REWARDS_PATH, false);
            // No default is passed here, unlike the other arrays, so leagueRewards holds whatever
            // GSUtils.OptArray returns when the key is absent.
            leagueRewards = GSUtils.OptArray(data, LEAGUE_REWARDS_PATH, x => new LootEntry(x));
            collectedCheckpointRewards = Data.Opt(data, COLLECTED_CHECKPOINT_REWARDS_PATH, false);
            // The outer array holds one entry per reward row, and each entry is converted with
            // GSUtils.ToArray into its own LootEntry array.
            checkpointRewards = GSUtils.OptArray(data, CHECKPOINT_REWARDS_PATH, x => GSUtils.ToArray(x, y => new LootEntry(y)), new LootEntry[0][]);
            finalizedCompetitions = GSUtils.OptArray(data, FINALIZED_COMP_PATH, x => (string)x, new string[0]);
        }

        /// <summary>
        /// Walks the choices, and at the first null choice or one whose DefId has no task
        /// definition in Managers.ClanDataManager, replaces the whole set with an empty array
        /// through the setter and stops. Valid choices are not kept separately, and a null array is
        /// left as it is.
        /// </summary>
        public void Sync()
        {
            if(taskChoices != null)
            {
                for (int i = 0; i < taskChoices.Length; ++i)
                {
                    if (taskChoices[i] == null || Managers.ClanDataManager.GetTaskDef(taskChoices[i].DefId) == null)
                    {
                        TaskChoices = new Competitions.Task[] { };
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads cachedData.Id and finalizedCompetitions.Length, so both cachedData and
        /// finalizedCompetitions must be non-null when this is called.
        /// </summary>
        public void FinalizeCompetition()
        {
            var compId = cachedData.Id;

            // The id is added only if it is absent, so repeat calls for one competition add it
            // once: with ["a"], id "b" gives ["a","b"], while id "a" leaves ["a"].
            if(ObjectUtils.IndexOf(finalizedCompetitions, compId) == -1)
            {
                // Array.Resize puts a longer array into the field, and the setter is then called
                // with that same array so the map receives the updated list.
                Array.Resize(ref finalizedCompetitions, finalizedCompetitions.Length + 1);
                finalizedCompetitions[finalizedCompetitions.Length - 1] = compId;
                FinalizedCompetitions = finalizedCompetitions;
            }

            // Finalized is set on every call, whether or not the id was new.
            Finalized = true;
        }
    }
}
