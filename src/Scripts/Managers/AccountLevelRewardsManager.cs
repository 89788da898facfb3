/*
 * Hands out account-level rewards: when an XP change crosses levels, each newly reached level's
 * loot table from config is claimed, and a level-up popup payload is raised through
 * LevelUpRewardsClaimed. Init subscribes to the player's XP event and Dispose unsubscribes.
 */
using gs.data;
using gs.log;
using System;
using System.Linq;
using Core;
using Talrora.DataModel;
using Talrora.Utils;

namespace Talrora.Managers
{
    public static class AccountLevelRewardsManager
    {
        public const string DATA_PATH_KEY = "accountlevelrewards";
        public const string ACCOUNT_LEVEL_PREFIX = "l";

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();

        public static event Action<PropertyContainer> LevelUpRewardsClaimed;

        public static void Init()
        {
            // Unsubscribing first keeps repeated Init calls from attaching the handler twice.
            Dispose();
            PlayerModel.Instance.XpChangedEvent += OnPlayerXpChanged;
        }

        public static void Dispose()
        {
            PlayerModel.Instance.XpChangedEvent -= OnPlayerXpChanged;
        }

        public static LootContainerModel GetRewards(int accountLevel)
        {
            LootContainerModel loot = null;
            // Example: level 5 reads the key accountlevelrewards.l5.
            string mapEntryKey = DATA_PATH_KEY + "." + ACCOUNT_LEVEL_PREFIX + accountLevel;

            if (Data.Has<string>(TalroraDataManager.Config, mapEntryKey))
            {
                loot = LootManager.GetLoot(Data.Get<string>(TalroraDataManager.Config, mapEntryKey), 1);
            }
            else
            {
                // A missing entry is logged and yields null.
                logger.Error("Could not find loot table assigned to account level '{0}'", accountLevel);
            }

            return loot;
        }

        #region Private methods

        private static void OnPlayerXpChanged(XpDeltaContext context)
        {
            // Runs once per level gained. For example, going from 3 to 5 handles levels 4 and 5,
            // while no change or a drop handles none.
            for (int i = context.OldLevelCurve.Level + 1; i <= context.NewLevelCurve.Level; i++)
            {
                // A null table becomes an empty container, so the popup still fires with no
                // rewards; ToArray claims each loot entry now, once, rather than on each later
                // enumeration.
                ClaimedLootModel[] claimedRewards = (GetRewards(i) ?? new LootContainerModel()).Select(loot => new ClaimedLootModel(loot, LootManager.ClaimLoot(loot, "Level up", "Collect", null))).ToArray();

                PropertyContainer popupData = new PropertyContainer(new object[]
                {
                    "popupId", "levelup",
                    "level", (long) i,
                    "claimedRewards", claimedRewards,
                });

                if (LevelUpRewardsClaimed != null)
                {
                    LevelUpRewardsClaimed(popupData);
                }
            }
        }

        #endregion
    }
}
