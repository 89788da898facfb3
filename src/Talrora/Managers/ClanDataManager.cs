/*
 * Keeps clan and competition definitions from the game config in static tables, along with a clan
 * model of join-request timestamps, and answers permission, join-eligibility and task lookups from
 * them. LoadDefs clears and rebuilds the role, permission, league and task tables. LoadModels
 * reads the clan state and then prunes expired timestamps, which reads clanSettings, so LoadDefs
 * has to run first. Permission checks read the current clan from the GS ClanManager and compare
 * numeric ranks, where a smaller rank number counts as more authority. Task helpers resolve ids
 * through taskDefs and then map difficulty to points and type to localized text or icons.
 */
using Core;
using gs;
using gs.clan;
using gs.data;
using Talrora.DataModel;
using Talrora.DataModel.Clans;
using Talrora.GameStates.World;
using Talrora.Social.Competitions;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrora.Managers
{
    public static class ClanDataManager
    {
        #region CONSTS
        /// <summary>
        /// Config key for the map from difficulty name to points, which LoadDefs parses into
        /// difficultyToPoints.
        /// </summary>
        public const string TASK_POINTS_PATH = "taskpoints";
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Built from a null source in LoadDefs. Its DefaultItems["settingid"] entry supplies the
        /// id used to build clanSettings.
        /// </summary>
        private static ClanDefaultsDef clanDefaults;
        public static ClanDefaultsDef ClanDefaults { get { return clanDefaults; } }

        /// <summary>
        /// Source of the member cap, the role and permission id lists and the join-request
        /// cooldown.
        /// </summary>
        private static ClanSettingsDef clanSettings;
        public static ClanSettingsDef ClanSettings { get { return clanSettings; } }

        /// <summary>
        /// Null until LoadModels runs and again after Dispose. LogJoinRequest and HasCooldownToJoin
        /// dereference it without a check.
        /// </summary>
        private static ClanModel clanModel;

        /// <summary>
        /// Read from GS.Api on every access rather than cached, so currentClan always reflects the
        /// live manager.
        /// </summary>
        private static ClanManager ClanManager { get { return GS.Api.ClanManager; } }

        /// <summary>
        /// Filled in PermissionIds order by LoadDefs and emptied in place by Dispose. The getter
        /// hands out this same list object.
        /// </summary>
        private static List<ClanPermissionDef> clanPermissions = new List<ClanPermissionDef>();
        public static List<ClanPermissionDef> ClanPermissions { get { return clanPermissions; } }

        /// <summary>
        /// Held in RoleIds order, so when two defs share a GSRank, lookups return the earlier one.
        /// </summary>
        private static List<ClanRoleDef> clanRoles = new List<ClanRoleDef>();
        public static List<ClanRoleDef> ClanRoles { get { return clanRoles; } }
        #endregion

        #region METHODS
        public static ClanPermissionDef GetClanPermissionDef(JoinPermission gsPermission)
        {
            // Returns null when no loaded permission def matches.
            return clanPermissions.FirstOrDefault(x => x.GSPermission == gsPermission);
        }

        public static ClanRoleDef GetClanRoleDef(Rank gsRank)
        {
            // A rank with no def of its own falls back to the Rank.NONE def. The result is null
            // only if that fallback is missing as well.
            ClanRoleDef roleDef = clanRoles.FirstOrDefault(x => x.GSRank == gsRank);
            if (roleDef == null)
            {
                roleDef = clanRoles.FirstOrDefault(x => x.GSRank == Rank.NONE);
            }
            return roleDef;
        }

        /// <summary>
        /// Reads the int "rank" from the player's entry in clan.players. Returns null if the player
        /// is absent or has no rank. Otherwise it delegates, so unmapped ranks resolve to the NONE
        /// role.
        /// </summary>
        public static ClanRoleDef GetClanRoleDef(gs.clan.Clan clan, string playerId)
        {
            IDictionary<string, object> playerData = clan.players;
            if (playerData.Has(playerId))
            {
                object playerInfoData = playerData[playerId];
                if (playerInfoData.Has<int>("rank"))
                {
                    Rank rank = (Rank)playerInfoData.Get<int>("rank");
                    return GetClanRoleDef(rank);
                }
            }
            return null;
        }

        public static ClanRoleDef GetSelfRoleDef()
        {
            // Null when the local player, identified by ServerIdentityManager.ClientIdentity, is
            // in no clan.
            if (ClanManager.currentClan != null)
            {
                return GetClanRoleDef(ClanManager.currentClan, ServerIdentityManager.ClientIdentity);
            }
            return null;
        }

        /// <summary>
        /// Compares the raw rank ints. With self at 1 and target at 3 the result is true, while
        /// equal ranks give false. The local player's entry is indexed directly, so it must exist
        /// in clan.players.
        /// </summary>
        public static bool CanManagePlayer(string playerId)
        {
            if (ClanManager.currentClan != null)
            {
                gs.clan.Clan clan = ClanManager.currentClan;
                if (clan.players.ContainsKey(playerId))
                {
                    int playerLevel = clan.players[playerId].Get<int>("rank");
                    int selfLevel = clan.players[ServerIdentityManager.ClientIdentity].Get<int>("rank");
                    return selfLevel < playerLevel;
                }
            }
            return false;
        }

        public static bool CanManageRequests()
        {
            ClanRoleDef selfRoleDef = GetSelfRoleDef();
            if(selfRoleDef != null)
            {
                // Uses the resolved role def, so a player with an unmapped rank is judged by the
                // NONE role's rank value. With rank 2 this is true; with rank 3 it is false.
                return (int)selfRoleDef.GSRank <= 2;
            }
            return false;
        }

        public static bool CanManageDetails()
        {
            ClanRoleDef selfRoleDef = GetSelfRoleDef();
            if (selfRoleDef != null)
            {
                // Uses the same rank threshold of 2 or less as CanManageRequests.
                return (int)selfRoleDef.GSRank <= 2;
            }
            return false;
        }

        public static string GetRequestToJoinMessage(string playerId)
        {
            // Indexes pending directly, so it expects a current clan and a pending entry for
            // playerId.
            return ClanManager.currentClan.pending[playerId].Get<string>("joinMessage");
        }

        /// <summary>
        /// Type is set before any check, so the params carry it on every path. The checks run in
        /// order (already in a clan, full, level) and the first failure sets FloatingText. For
        /// example, with MaxMemberCount 30 and 30 players the result is "Club Full". The minimum
        /// level is enforced only when the clan data defines it.
        /// </summary>
        public static bool CanJoinClan(gs.clan.Clan clan, out InvalidActionParams invalidActionParams)
        {
            invalidActionParams = new InvalidActionParams();
            invalidActionParams.Type = InvalidActionType.JoinClan; 
            if(ClanManager.currentClan != null)
            {
                invalidActionParams.FloatingText = "Already in a Club";
                return false;
            }
            if(clan.players.Keys.Count >= clanSettings.MaxMemberCount)
            {
                invalidActionParams.FloatingText = "Club Full";
                return false;
            }
            if(clan.data.Has<int>("minLevel"))
            {
                int minLevel = clan.data.Get<int>("minLevel");
                if(PlayerModel.Instance.Level < minLevel)
                {
                    invalidActionParams.FloatingText = "Level Too Low";
                    return false;
                }
            }
            return true;
        }

        public static bool TryGetClanProperty<T>(gs.clan.Clan clan, string key, out T value)
        {
            // value stays default(T) when the key is absent or Has<T> rejects it for type T.
            value = default(T);
            if(clan.data.Has<T>(key))
            {
                value = clan.data.Get<T>(key);
                return true;
            }
            return false;
        }

        public static void LogJoinRequest(string clanId)
        {
            // Pruning first removes expired entries. Dictionary.Add still throws if clanId is
            // within its cooldown, so a clan can be logged again only after its entry expires.
            ValidateModels();
            Dictionary<string, long> copy = clanModel.JoinRequestTimestamps;
            copy.Add(clanId, ServerTimestampManager.NowTimestamp);
            clanModel.JoinRequestTimestamps = copy;
        }

        public static bool HasCooldownToJoin(string clanId)
        {
            ValidateModels();
            // Because ValidateModels runs first, this is true only while the time since the logged
            // request is under RequestAgainDelay.
            return clanModel.JoinRequestTimestamps.ContainsKey(clanId);
        }
        #endregion

        #region COMPETITION_PROPERTIES
        /// <summary>
        /// Replaced wholesale by LoadDefs from the "leagues" config section.
        /// </summary>
        private static Dictionary<string, LeagueDef> leagueDefs = new Dictionary<string, LeagueDef>();
        public static Dictionary<string, LeagueDef> LeagueDefs { get { return leagueDefs; } }

        public static LeagueDef[] OrderedLeagueDefs
        {
            get
            {
                // Sorts ascending by Tier and builds a new array on each access.
                return leagueDefs.Values.OrderBy(x => x.Tier).ToArray();
            }
        }

        public static string TopLeagueDefId
        {
            get
            {
                // The highest-tier league id. Last throws when no leagues are loaded.
                return OrderedLeagueDefs.Last().LeagueId;
            }
        }

        public static List<string> CheckpointsByUnlockLeague
        {
            get
            {
                // Entry i holds the id of the lowest-tier league whose first threshold row has
                // more than i entries. For example, tier 1 with 3 thresholds and tier 2 with 5
                // gives [L1, L1, L1, L2, L2]. Leagues with no threshold rows are skipped.
                List<string> mapping = new List<string>();
                LeagueDef[] orderedLeagueDefs = OrderedLeagueDefs;
                foreach (LeagueDef def in orderedLeagueDefs)
                {
                    if(def.CheckpointThresholds.Length == 0)
                    {
                        continue;
                    }
                    for (int i = 0; i < def.CheckpointThresholds[0].Length; i++)
                    {
                        if(i >= mapping.Count)
                        {
                            mapping.Add(def.LeagueId);
                        }
                    }
                }
                return mapping;
            }
        }

        /// <summary>
        /// Task defs keyed by id, filled by LoadDefs from the "tasks" list.
        /// </summary>
        private static Dictionary<string, TaskDef> taskDefs = new Dictionary<string, TaskDef>();

        /// <summary>
        /// Maps a task level to its task ids, in config order.
        /// </summary>
        private static Dictionary<int, List<string>> taskLevelCurve = new Dictionary<int, List<string>>();

        /// <summary>
        /// Points per difficulty. GetTaskPoints indexes it directly.
        /// </summary>
        private static Dictionary<TaskDifficulty, int> difficultyToPoints = new Dictionary<TaskDifficulty, int>();

        /// <summary>
        /// Localization ids for each task type's name and description.
        /// </summary>
        private static Dictionary<TaskType, TaskTypeInfoDef> taskTypeInfo = new Dictionary<TaskType, TaskTypeInfoDef>();
        #endregion

        #region COMPETITION_METHODS
        public static TaskDef GetTaskDef(string taskId)
        {
            if (taskDefs.ContainsKey(taskId))
            {
                return taskDefs[taskId];
            }
            return null;
        }

        /// <summary>
        /// Returns 0 for an unknown task id. A known task whose difficulty is missing from
        /// difficultyToPoints throws KeyNotFoundException.
        /// </summary>
        public static int GetTaskPoints(string taskId)
        {
            TaskDef taskDef = GetTaskDef(taskId);
            if(taskDef != null)
            {
                return difficultyToPoints[taskDef.Difficulty];
            }
            return 0;
        }

        public static string GetTaskTypeName(string taskId)
        {
            TaskDef taskDef = GetTaskDef(taskId);
            // Returns null when the task is unknown or its type has no info entry.
            if(taskDef != null && taskTypeInfo.ContainsKey(taskDef.Type))
            {
                return LocalizationUtils.Get(taskTypeInfo[taskDef.Type].TaskTypeNameId, null);
            }
            return null;
        }

        public static string GetTaskDescription(Talrora.Social.Competitions.Task task)
        {
            // The {ARG} value stays empty when the bucket has no argument or the argument is not a
            // known item. {QUANTITY} comes from the task's TotalSize.
            if(task != null && taskTypeInfo.ContainsKey(task.Def.Type))
            {
                string argName = string.Empty;
                string arg = task.Def.Bucket.Argument;
                if (!string.IsNullOrEmpty(task.Def.Bucket.Argument))
                {
                    ItemDef itemDef = ItemManager.GetItemDef(arg);
                    if(itemDef != null)
                    {
                        argName = LocalizationUtils.Get(itemDef.DisplayNameId, null);
                    }
                }
                return LocalizationUtils.Get(taskTypeInfo[task.Def.Type].TaskTypeDescId, new Dictionary<string, string>() 
                {
                { "{QUANTITY}", task.TotalSize.ToString()},
                { "{ARG}", argName}
                });
            }
            return null;
        }

        public static string GetTaskIcon(string taskId)
        {
            TaskDef taskDef = GetTaskDef(taskId);
            if(taskDef != null)
            {
                // Trains, MPS and Fishing use fixed global icons. Every other type uses the icon
                // of the item named by the bucket argument.
                switch (taskDef.Type)
                {
                    case TaskType.Trains:
                        return GlobalsManager.Get<string>("icon-train");
                    case TaskType.MPS:
                        return GlobalsManager.Get<string>("icon-mewps");
                    case TaskType.Fishing:
                        return GlobalsManager.Get<string>("icon-fishing");
                    default:
                        return ItemManager.GetIconAssetKey(taskDef.Bucket.Argument);
                }
            }
            return null;
        }

        public static List<string> GetCompetitionTasksForLevel(int level)
        {
            //Check if there is a mapping for this level, if not return closest lower level
            for(; level >= 0; level--)
            {
                // Walks down from level to 0. If the curve has levels 1 and 5, a request for 7
                // returns the level-5 list, and a request for 0 returns an empty list. The stored
                // list itself is returned, so caller edits change the curve.
                if(taskLevelCurve.ContainsKey(level))
                {
                    return taskLevelCurve[level];
                }
            }
            return new List<string>();
        }

        public static Dictionary<TaskDifficulty, List<string>> GroupTasksByDifficulty(List<string> tasks)
        {
            Dictionary<TaskDifficulty, List<string>> groupedTasks = new Dictionary<TaskDifficulty, List<string>>();
            // Unknown ids are dropped, ids keep their input order within each group, and only
            // difficulties that occur become keys.
            foreach(string taskId in tasks)
            {
                TaskDef taskDef = GetTaskDef(taskId);
                if(taskDef != null)
                {
                    if(groupedTasks.ContainsKey(taskDef.Difficulty))
                    {
                        groupedTasks[taskDef.Difficulty].Add(taskId);
                    }
                    else
                    {
                        groupedTasks.Add(taskDef.Difficulty, new List<string>() { taskId });
                    }
                }
            }
            return groupedTasks;
        }
        #endregion

        #region PUBLIC_METHODS
        public static void LoadDefs()
        {
            // Clearing first stops repeated loads from appending duplicate roles, permissions and
            // tasks. difficultyToPoints and taskTypeInfo are not cleared there but are reassigned
            // below.
            Dispose();
            clanDefaults = new ClanDefaultsDef(null);
            clanSettings = new ClanSettingsDef((string)clanDefaults.DefaultItems["settingid"]);
            foreach (string clanRoleDefName in clanSettings.RoleIds)
            {
                clanRoles.Add(new ClanRoleDef(clanRoleDefName));
            }

            foreach (string clanPermissionDefName in clanSettings.PermissionIds)
            {
                clanPermissions.Add(new ClanPermissionDef(clanPermissionDefName));
            }

            leagueDefs = TalroraDataManager.Config.OptDictionary("leagues", x => new LeagueDef(x), null);

            List<object> taskCurveData = TalroraDataManager.Config.Get<List<object>>("tasks");
            if (taskCurveData != null)
            {
                foreach (object taskObj in taskCurveData)
                {
                    TaskDef taskDef = new TaskDef(taskObj);
                    // Add throws if the config lists the same task id twice.
                    taskDefs.Add(taskDef.Id, taskDef);
                    if (!taskLevelCurve.ContainsKey(taskDef.Level))
                    {
                        taskLevelCurve.Add(taskDef.Level, new List<string>());
                    }
                    taskLevelCurve[taskDef.Level].Add(taskDef.Id);
                }
            }

            // Values go through Convert.ToInt32, so any numeric config type is accepted. A missing
            // section yields an empty map, and then GetTaskPoints throws for every known task.
            difficultyToPoints = TalroraDataManager.Config
                .Opt<Dictionary<string, object>>(TASK_POINTS_PATH, new Dictionary<string, object>())
                .ToDictionary(x => EnumUtils.Parse<TaskDifficulty>(x.Key, true), x => Convert.ToInt32(x.Value));

            taskTypeInfo = TalroraDataManager.Config.OptDictionary("tasktypeinfo", x => new TaskTypeInfoDef(x), new Dictionary<string, TaskTypeInfoDef>())
                .ToDictionary(x => EnumUtils.Parse<TaskType>(x.Key, true), x => x.Value);
        }

        public static void LoadModels()
        {
            // A missing "clan" state entry falls back to an empty object.
            clanModel = new ClanModel(TalroraDataManager.State.GetOSD<object>("clan", Data.Obj()));
            ValidateModels();
        }

        private static void ValidateModels()
        {
            Dictionary<string, long> joinRequestTimestamps = clanModel.JoinRequestTimestamps;
            // Keeps entries younger than RequestAgainDelay, compared in seconds. With a delay of
            // 3600 s, an entry 4000 s old is dropped and one 100 s old is kept.
            joinRequestTimestamps = joinRequestTimestamps.Where(kvp =>
            {
                long delta = ServerTimestampManager.NowTimestamp - kvp.Value;
                return delta < clanSettings.RequestAgainDelay.TotalSeconds;
            }).ToDictionary(x => x.Key, x => x.Value);
            clanModel.JoinRequestTimestamps = joinRequestTimestamps;
        }

        public static void Dispose()
        {
            // Collections are cleared in place, so lists previously obtained through ClanRoles or
            // ClanPermissions are emptied too. clanDefaults, clanSettings, difficultyToPoints and
            // taskTypeInfo are left as they are.
            if(clanRoles != null)
            {
                clanRoles.Clear();
            }

            if(clanPermissions != null)
            {
                clanPermissions.Clear();
            }

            if(leagueDefs != null)
            {
                leagueDefs.Clear();
            }

            if(taskDefs != null)
            {
                taskDefs.Clear();
            }

            if(taskLevelCurve != null)
            {
                taskLevelCurve.Clear();
            }

            clanModel = null;
        }
        #endregion
    }
}
