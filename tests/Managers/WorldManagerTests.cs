using Talrora.DataModel;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Managers
{
	public class WorldManagerTests : EngineTest
	{
		[Fact]
		public void LoadDefsLoadsADefinitionOfEachKind()
		{
			TestGame.Start(ManagersData.Config, ManagersData.State);

			Assert.Equal(ItemDef.ItemType.Goods, ItemManager.GetItemDef("wheat").Type);
			Assert.NotNull(GoodsManager.GetGoodsDef("bread"));
			Assert.Equal(10, EconomyManager.GetRushCost("default", 3600));
			Assert.Equal(75, StorageBuildingUpgradeManager.GetStorageBuildingCapacity("barn", 2));
			Assert.Equal(100, BuildingUpgradeManager.BuildingUpgradesDef.BuildingUpgradeEntriesMap["farm"][0].CoinCost);
			Assert.NotNull(KittenBonusManager.GetBonusDef("kitten-bonus-shop-buildings"));
			Assert.Equal("wood", LockboxManager.GetLockboxDef("box").ThemeId);
			Assert.Equal("box_wood", LockboxManager.GetLockboxThemeDef("wood").SpriteAssetId);
			Assert.NotNull(LockboxManager.GetLockboxQualityDef("plain"));
			Assert.Single(FishingManager.GetFishSpawnCurveDef("pond").FishSpawnCurveEntries);
			Assert.NotNull(CellTypeManager.GetCellTypeDef("grass"));
			Assert.Equal(2, PlaceableManager.GetPlaceableDef("farm").Width);
			Assert.NotNull(RegionManager.GetRegionDef("r1"));
			Assert.Equal("farm", PlaceableSpawnerManager.GetSpawnerDef("rocks").BuildingId);
			Assert.NotNull(CharacterBarkManager.GetCharacterBarkDef("owl"));
			Assert.Equal("building", ShopManager.GetShopItemDef("shop_farm").Category);
			Assert.NotNull(TimedOrdersManager.Instance.CurveDef);
			Assert.Equal(1, UntimedOrdersManager.GetTrainDef("train_1").UnlockLevel);
			Assert.Equal(3, BuildingBonusManager.GetBuildingBonusReqCurveDef("c1").GetReqItemAmountAtLevel(1));
			Assert.NotNull(BuildingBonusManager.GetBuildingBonusTypeDef("speed"));
			Assert.Equal("farm", BuildingBonusManager.GetBuildingIdFromBonusReqItemId("trout"));
			Assert.NotNull(ClanDataManager.ClanSettings);
			Assert.NotNull(TalroraQuestManager.GetQuestDef<EpicQuestDef>("q1"));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void LoadDefsAgainReplacesTheDefinitions()
		{
			TestGame.Start(ManagersData.Config, ManagersData.State);
			TestGame.Start(ManagersData.Config.Replace("\"coincost\": 120", "\"coincost\": 150"), ManagersData.State);

			Assert.Equal(150, ShopManager.GetShopItemDef("shop_farm").CoinCost);
			Assert.Empty(Host.Exceptions);
		}
	}
}
