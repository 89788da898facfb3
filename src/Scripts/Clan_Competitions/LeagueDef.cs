/*
 * Parses one league's settings from a map: ids, tier, promotion loot, task count, the checkpoint
 * count needed to advance, and tables of checkpoint thresholds and rewards. The threshold and
 * reward tables are arrays of rows. GetCheckpointThresholdsFromActiveMemberCount picks a threshold
 * row by active member count through a generic private lookup.
 */
using Core.JSON;
using Core.Utils;
using Core;
using gs;
using Talrora.DataModel;
using System.Collections.Generic;
using System.Linq;
using System;
using gs.data;

namespace Talrora.Social.Competitions
{
    public class LeagueDef
    {
        public const string PATH                                = "leagues";

        public const string DEFAULT_LEAGUE                      = "league-1";

        private const string ID_PATH                            = "leagueid";
        private const string TIER_PATH                          = "tier";
        private const string NAME_PATH                          = "displaynameid";
        private const string ICON_PATH                          = "iconid";
        public const string PROMOTE_LOOT_PATH                   = "promoteloot";
        private const string TASK_COUNT_PATH                    = "taskcount";
        private const string CHECKPOINT_TO_ADVANCE_PATH         = "checkpointtoadvance";
        public const string CHECKPOINT_THRESHOLDS_PATH          = "checkpointthresholds";
        public const string CHECKPOINT_REWARDS_PATH             = "checkpointrewards";

        public string LeagueId { get; private set; }
        public int Tier { get; private set; }
        public string LeagueNameId { get; private set; }
        public string LeagueIconId { get; private set; }
        public string[] PromoteLoot { get; private set; }
        public int TaskCount { get; private set; }
        public int CheckpointToAdvance { get; private set; }
        public int[][] CheckpointThresholds { get; private set; }
        public CheckpointRewardsDef[][] CheckpointRewards { get; private set; }


        public LeagueDef(object data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }

            if(Data.As(data) as IDictionary<string, object> == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            LeagueId = Data.Get<string>(data, ID_PATH);
            LeagueNameId = Data.Get<string>(data, NAME_PATH);
            Tier = Data.Get<int>(data, TIER_PATH);
            // The icon falls back to an empty string, while the name, tier, task count and
            // checkpoint-to-advance values are read through Data.Get.
            LeagueIconId = Data.Opt<string>(data, ICON_PATH, string.Empty);
            PromoteLoot = GSUtils.OptArray(data, PROMOTE_LOOT_PATH, ObjectUtils.ChangeType<string>, new string[0]);
            TaskCount = Data.Get<int>(data, TASK_COUNT_PATH);
            CheckpointToAdvance = Data.Get<int>(data, CHECKPOINT_TO_ADVANCE_PATH);
            // Each row is an array of ints, one per checkpoint; the lookup below indexes rows by
            // active member count, so row 3 serves 3 active members.
            CheckpointThresholds = GSUtils.OptArray(data, CHECKPOINT_THRESHOLDS_PATH, x => GSUtils.ToArray(x, ObjectUtils.ChangeType<int>), new int[0][]);
            // Rewards use the same row-of-rows layout, with each cell parsed by
            // CheckpointRewardsDef.
            CheckpointRewards = GSUtils.OptArray(data, CHECKPOINT_REWARDS_PATH, x => GSUtils.ToArray(x, y => new CheckpointRewardsDef(y)), new CheckpointRewardsDef[0][]);
        }


        /// <summary>
        /// Counts the entries of the first threshold row only, and returns 0 when there are no
        /// rows.
        /// </summary>
        public int CheckpointCount
        {
            get
            {
                if(CheckpointThresholds.Length == 0)
                {
                    return 0;
                }

                return CheckpointThresholds[0].Length;
            }
        }

        public int[] GetCheckpointThresholdsFromActiveMemberCount(int activeMemberCount)
        {
            return GetIndexFromActiveMemberCount(CheckpointThresholds, activeMemberCount);
        }

        /// <summary>
        /// Returns an empty array when the table is null or empty. Otherwise activeMemberCount is
        /// used as a row index, capped at the last row: with 4 rows a count of 2 gives row 2, and a
        /// count of 9 gives row 3.
        /// </summary>
        private T[] GetIndexFromActiveMemberCount<T>(T[][] targetArray, int activeMemberCount)
        {
            if (targetArray == null || targetArray.Length == 0 )
            {
                return new T[] { };
            }

            // Starting at the last row means a count at or beyond the table length never matches
            // in the loop and falls through to that row.
            int index = targetArray.Length - 1;
            for (int i = 0; i < targetArray.Length; i++)
            {
                if (i == activeMemberCount)
                {
                    index = i;
                    break;
                }

                if (i > activeMemberCount) 
                {
                    index = i - 1;
                    break;
                }
            }

            return targetArray[index];
        } 
    }
}
