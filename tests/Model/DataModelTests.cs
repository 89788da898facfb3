/*
 * Runs the data model against a small game built from the Config and State constants. Each test
 * starts the game, calls the inventory, player, loot or quest managers, and checks both their
 * results and the saved state read through gs.data.Data. Beyond empty sections for the kinds the
 * loader enumerates, the config has wheat, bread, nails, three currency-like items, a three-level
 * XP curve (0, 10, 30) with soft caps of 100, 200 and 300, loot tables, and a 'farm' epic quest
 * with three sub-quests. Quest tests bracket TalroraQuestManager with Begin and End.
 */
using System.Collections.Generic;
using System.Linq;
using Talrora.DataModel;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Model
{
	/// <summary>The data model's jobs (item defs, inventory, currencies and XP, loot, quest rewards) on a small game.</summary>
	public class DataModelTests : EngineTest
	{
		// The sections every LoadDefs enumerates (empty here), then the test's items, curves, loot and quests.
		const string Config = @"{
			'debrisclearers': {}, 'buildings': {}, 'characters': {}, 'buildingupgradematerials': {}, 'fishingtools': {}, 'fish': {},
			'lockboxes': {}, 'rushcurvemultipliers': {}, 'buildingbonustypes': {}, 'buildingbonuses': {}, 'buildingbonusrequirements': {},
			'buildingbonusreqcurves': {}, 'kittenbonuses': {}, 'lockboxthemes': {}, 'lockboxqualities': {}, 'fishspawncurves': {},
			'placeablespawners': {}, 'region': {}, 'characterbark': {}, 'clandefaults': {'settingid': 's'}, 'buildingupgradescurve': {},
			'productionbuildingslots': {}, 'rushcurve': [], 'softcurrencyconversioncurve': [],
			'world': {'placeables': {}, 'celltypes': {}, 'worlds': {}, 'sectors': {}},
			'goods': {
				'wheat': {'displaynameid': 'wheat', 'iconassetid': 'icon_wheat', 'storagetype': 'goods', 'sellprice': 2, 'timetobuild': '2m'},
				'bread': {'displaynameid': 'bread', 'iconassetid': 'icon_bread', 'storagetype': 'goods', 'ingredients': {'wheat': 3}, 'productionxpgranted': 4}},
			'buildingmaterials': {'nail': {'displaynameid': 'nail', 'iconassetid': 'icon_nail', 'storagetype': 'build-mat'}},
			'miscitems': {
				'soft': {'displaynameid': 'soft', 'iconassetid': 'icon_soft', 'typeoverride': 'Currency'},
				'premium': {'displaynameid': 'premium', 'iconassetid': 'icon_premium', 'typeoverride': 'Currency'},
				'xp': {'displaynameid': 'xp', 'iconassetid': 'icon_xp', 'typeoverride': 'XP'}},
			'accountxpcurve': {'l1': 0, 'l2': 10, 'l3': 30},
			'softcurrencycapcurve': {'l1': 100, 'l2': 200, 'l3': 300},
			'accountlevelrewards': {'l2': 'levelgift'},
			'loottables': {
				'and': {
					'levelgift': {'e1': {'itemid': 'premium', 'mincount': 5, 'maxcount': 5}},
					'crate': {'e1': {'itemid': 'wheat', 'mincount': 2, 'maxcount': 2, 'percentage': 100},
						'e2': {'itemid': 'soft', 'mincount': 10, 'maxcount': 10}, 'e3': {'tableid': 'tools', 'mincount': 1, 'maxcount': 1}}},
				'or': {'tools': {'e1': {'itemid': 'nail', 'mincount': 3, 'maxcount': 3, 'percentage': 100}}}},
			'__gs': {'quests': {
				'farm': {'questmodeltype': 'epic', 'activatemethod': 'push', 'completion': {'c1': {'eval': 'quests.rush.state >= 4'}},
					'questchains': {'c1': {'questchainstartid': 'harvest'}, 'c2': {'questchainstartid': 'deliver'}, 'c3': {'questchainstartid': 'rush'}}},
				'harvest': {'questmodeltype': 'sub', 'activatemethod': 'push', 'consumecompletionitems': true,
					'completion': {'c1': {'eval': 'inventory.wheat.count', 'target': 5, 'itemid': 'wheat'}},
					'rewards': {'r1': {'type': 'soft', 'value': 20}, 'r2': {'type': 'nail', 'value': 1}}},
				'deliver': {'questmodeltype': 'sub', 'activatemethod': 'pull', 'manualcomplete': true, 'consumecompletionitems': true,
					'completion': {'c1': {'eval': 'inventory.wheat.count', 'target': 2, 'itemid': 'wheat'}}, 'rewards': {'r1': {'type': 'soft', 'value': 7}}},
				'rush': {'questmodeltype': 'sub', 'activatemethod': 'pull', 'consumecompletionitems': true,
					'completion': {'c1': {'eval': 'inventory.nail.count', 'target': 2, 'itemid': 'nail', 'completionreqid': 'goods_type_inventory'}}, 'rewards': {'r1': {'type': 'soft', 'value': 9}}}}}
		}";

		/// <summary>
		/// Level 1 with 0 XP, 50 soft, 3 premium, 3 wheat and 5 nails; most worked numbers in the
		/// tests start from these.
		/// </summary>
		const string State = @"{'account': {'level': 1, 'xp': 0, 'currencies': {'soft': 50, 'premium': 3}}, 'inventory': {'wheat': {'count': 3}, 'nail': {'count': 5}}}";

		public override void Dispose()
		{
			// GS commits to this test's data folder when it is reset: reset it before the folder goes
			gs.GS.Reset();
			base.Dispose();
		}

		/// <summary>
		/// The quotes are swapped on both texts, since the constants use single quotes; a state
		/// passed in by a test is swapped the same way.
		/// </summary>
		static void Start(string state = State)
		{
			TestGame.Start(Config.Replace('\'', '"'), state.Replace('\'', '"'));
		}

		static long Count(string itemId)
		{
			return InventoryManager.InventoryItemCount(itemId);
		}

		[Fact]
		public void ItemDefsAreLoadedFromEachSectionWithTheirTypes()
		{
			Start();

			var wheat = ItemManager.GetItemDef<GoodsDef>("wheat");
			Assert.Equal(ItemDef.ItemType.Goods, wheat.Type);
			// The '2m' build time is read as 120 seconds.
			Assert.Equal(120, wheat.BaseTimeToBuild);
			Assert.Equal(2, wheat.SellPrice);
			Assert.Equal("icon_wheat", ItemManager.GetIconAssetKey("wheat"));
			Assert.Equal(3L, ItemManager.GetItemDef<GoodsDef>("bread").IngredientsRequirement["wheat"]);
			Assert.Equal(4, ItemManager.GetItemDef<GoodsDef>("bread").ProductionXPGranted);
			// The ids are sorted before comparing, so the check does not rest on the order in
			// which GetItemDefs returns them.
			Assert.Equal(new[] { "bread", "wheat" }, ItemManager.GetItemDefs<GoodsDef>().Select(d => d.Id).OrderBy(i => i));

			Assert.Equal("build-mat", ItemManager.GetItemDef<BuildingMaterialDef>("nail").StorageType);
			Assert.Equal(ItemDef.ItemType.Currency, ItemManager.GetItemType("soft"));
			Assert.Equal(ItemDef.ItemType.XP, ItemManager.GetItemType("xp"));
			// An id found in no section gives ItemType.None rather than throwing.
			Assert.Equal(ItemDef.ItemType.None, ItemManager.GetItemType("unknown"));
			// Asking for a def under the wrong type gives null: wheat is a GoodsDef, not a
			// BuildingMaterialDef.
			Assert.Null(ItemManager.GetItemDef<BuildingMaterialDef>("wheat"));
		}

		[Fact]
		public void GoodsAreAddedRemovedAndConsumedInTheSavedInventory()
		{
			Start();
			var changes = new List<string>();
			// Records each change as type, id, new count and the context's DeltaValue.
			InventoryManager.InventoryModifiedHandler onModified = (type, id, count, ctx) => changes.Add(type + " " + id + " " + count + " " + ctx.DeltaValue);
			InventoryManager.OnInventoryModified += onModified;
			try
			{
				InventoryManager.AddInventoryItem("wheat", 4, null).Apply();
				// This add has no Apply, yet the recorded change and the saved nail count of 7
				// show that it took effect.
				InventoryManager.AddInventoryItem("nail", 2, null);
				InventoryManager.RemoveInventoryItem("wheat", 2);
				Assert.True(InventoryManager.TryConsumeInventoryItem(ItemDef.ItemType.Goods, "wheat", 5));
			}
			finally
			{
				InventoryManager.OnInventoryModified -= onModified;
			}

			// Trace from 3 wheat and 5 nails: +4 wheat gives 7, +2 nails gives 7, -2 wheat gives
			// 5, and consuming 5 wheat gives 0.
			Assert.Equal(new[] { "Goods wheat 7 4", "BuildingMaterial nail 7 2", "Goods wheat 5 -2", "Goods wheat 0 -5" }, changes);
			Assert.Equal(0L, gs.data.Data.Get<long>(TalroraDataManager.State, "inventory.wheat.count"));
			Assert.Equal(7L, gs.data.Data.Get<long>(TalroraDataManager.State, "inventory.nail.count"));
			// Only the nails carry the build-mat storage type, so the storage count equals their
			// 7.
			Assert.Equal(7L, InventoryManager.GetStorageInventoryCount("build-mat"));
			// The tracked itemsconsumed count for wheat is 5: the TryConsume call adds to it, but
			// the removal of 2 does not.
			Assert.Equal(5L, Talrora.Tracking.ActionTracker.GetTrackCount(Talrora.Tracking.ActionTracker.ConstructPath("wheat", "itemsconsumed")));
		}

		[Fact]
		public void CurrencyAndXpGoToThePlayerAndTheCurveThresholdLevelsUpOnce()
		{
			// the loading chain runs again on a reload: its managers must not answer twice
			Start();
			Start();
			var currencies = new List<CurrencyDeltaContext>();
			var xps = new List<XpDeltaContext>();
			var caps = new List<int>();
			System.Action<CurrencyDeltaContext> onCurrency = currencies.Add;
			System.Action<XpDeltaContext> onXp = xps.Add;
			System.Action<int> onCap = caps.Add;
			var player = PlayerModel.Instance;
			player.CurrencyChangedEvent += onCurrency;
			player.XpChangedEvent += onXp;
			player.SoftCurrencyCapacityChangedEvent += onCap;
			try
			{
				// Soft goes from 50 to 75, under the level 1 cap of 100, and then removing 70
				// leaves 5.
				InventoryManager.AddInventoryItem("soft", 25, null);
				InventoryManager.RemoveInventoryItem("soft", 70);
				// 9 XP stays below the level 2 threshold of 10; the next single point reaches it.
				InventoryManager.AddInventoryItem("xp", 9, null);
				Assert.Equal(1, player.Level);
				InventoryManager.AddInventoryItem("xp", 1, null);
			}
			finally
			{
				player.CurrencyChangedEvent -= onCurrency;
				player.XpChangedEvent -= onXp;
				player.SoftCurrencyCapacityChangedEvent -= onCap;
			}

			Assert.Equal(5, player.CurrencyBalance("soft"));
			Assert.Equal(5L, Count("soft"));
			// The premium change from 3 to 8 is the level 2 reward, recorded after the two soft
			// changes.
			Assert.Equal(new[] { "soft 50>75", "soft 75>5", "premium 3>8" }, currencies.Select(c => c.CurrencyType + " " + c.OldValue + ">" + c.NewValue));
			Assert.Equal(10L, player.Xp);
			Assert.Equal(2, player.Level);
			// There is one XP event per add: the first moves no level, and the second moves one.
			Assert.Equal(new[] { 0L, 1L }, xps.Select(x => x.DeltaLevel));
			Assert.Equal(2, xps[1].NewLevelCurve.Level);
			// the level's soft currency cap and its account level reward (levelgift: 5 premium), once
			Assert.Equal(new[] { 200 }, caps);
			Assert.Equal(200, player.CoinCapacity);
			Assert.Equal(8, player.CurrencyBalance("premium"));
			Assert.Equal(10L, gs.data.Data.Get<long>(TalroraDataManager.State, "account.xp"));
			Assert.Equal(2, gs.data.Data.Get<int>(TalroraDataManager.State, "account.level"));
		}

		[Fact]
		public void LootTableIsRolledThenClaimedIntoInventoryAndCurrencies()
		{
			Start();

			// Rolling crate twice doubles each count: wheat 2×2=4, soft 10×2=20, and the nested
			// tools table's nails 3×2=6. The six individual entries are the three kinds times two
			// rolls.
			var loot = LootManager.GetLoot("crate", 2);
			Assert.Equal(new[] { "wheat 4", "soft 20", "nail 6" }, loot.Select(l => l.ItemId + " " + l.Count));
			Assert.Equal(6, loot.IndividualLootEntries.Count());

			// There is one claim context per combined entry, three here; claiming adds 4 wheat to
			// 3, 20 soft to 50 and 6 nails to 5.
			var contexts = LootManager.ClaimLoot(loot, "Test", "Open").ToList();

			Assert.Equal(3, contexts.Count);
			Assert.Equal(7L, Count("wheat"));
			Assert.Equal(70, PlayerModel.Instance.CurrencyBalance("soft"));
			Assert.Equal(11L, Count("nail"));
			// An unknown table id yields no loot rather than throwing.
			Assert.Empty(LootManager.GetLoot("missing"));
		}

		[Fact]
		public void QuestRewardsAreGrantedOnceWhenItCompletes()
		{
			Start();
			TalroraQuestManager.RunCommandChains = false;
			TalroraQuestManager.Begin();
			try
			{
				// One frame after Begin is enough to put the push-activated harvest quest in
				// progress.
				Host.Frame();
				Assert.True(TalroraQuestManager.IsQuestInProgress("harvest"));

				// Wheat goes from 3 to 12, past harvest's target of 5.
				InventoryManager.AddInventoryItem("wheat", 9, null);
				Host.Frame();
				Host.Frame();

				Assert.True(TalroraQuestManager.IsQuestCompleted("harvest"));
				// The 50 soft plus harvest's reward of 20; the nails are 5 plus its reward of 1,
				// and wheat 12-5=7.
				Assert.Equal(70, PlayerModel.Instance.CurrencyBalance("soft"));
				Assert.Equal(6L, Count("nail"));
				// its completion items (5 wheat) are taken once
				Assert.Equal(7L, Count("wheat"));
				Assert.Empty(Host.Exceptions);
			}
			finally
			{
				TalroraQuestManager.End();
			}
		}

		[Fact]
		public void CompletingAQuestByHandTakesItsItemsOnceAndGrantsOnlyAnAutoQuestsRewards()
		{
			Start();
			TalroraQuestManager.RunCommandChains = false;
			TalroraQuestManager.Begin();
			try
			{
				// auto-complete: the manager grants its rewards and takes its items, once
				Assert.True(TalroraQuestManager.TryMarkQuestAsComplete("rush"));
				Assert.Equal(59, PlayerModel.Instance.CurrencyBalance("soft"));
				Assert.Equal(3L, Count("nail"));
				// manual (the quest log grants these rewards): only its items are taken
				Assert.True(TalroraQuestManager.TryMarkQuestAsComplete("deliver"));
				Assert.Equal(59, PlayerModel.Instance.CurrencyBalance("soft"));
				Assert.Equal(1L, Count("wheat"));
				// A frame after both completions grants nothing more, so soft stays at 59.
				Host.Frame();
				Assert.True(TalroraQuestManager.IsQuestCompleted("rush") && TalroraQuestManager.IsQuestCompleted("deliver"));
				Assert.Equal(59, PlayerModel.Instance.CurrencyBalance("soft"));
				Assert.Empty(Host.Exceptions);
			}
			finally
			{
				TalroraQuestManager.End();
			}
		}

		[Fact]
		public void SpendingMoreThanIsHeldIsRefusedAndLeavesTheBalance()
		{
			Start();
			var player = PlayerModel.Instance;

			// Consuming more than is held (51 of 50) or a negative amount returns null and changes
			// nothing.
			Assert.Null(player.CurrencyConsume("soft", 51));
			Assert.Null(player.CurrencyConsume("soft", -1));
			InventoryManager.RemoveInventoryItem("soft", 51);
			Assert.Equal(50, player.CurrencyBalance("soft"));
			// A consume within the balance returns a context carrying the new value, 50-30=20.
			Assert.Equal(20, player.CurrencyConsume("soft", 30).NewValue);

			// TryConsume fails when the player is short: 4 wheat asked of 3 held, or bread with
			// none held. The wheat count stays at 3.
			Assert.False(InventoryManager.TryConsumeInventoryItem(ItemDef.ItemType.Goods, "wheat", 4));
			Assert.False(InventoryManager.TryConsumeInventoryItem(ItemDef.ItemType.Goods, "bread", 1));
			Assert.Equal(3L, Count("wheat"));
			// An id with no def gives a null context and writes nothing to the save.
			Assert.Null(InventoryManager.AddInventoryItem("unknown", 1, null));
			Assert.False(gs.data.Data.Has(TalroraDataManager.State, "inventory.unknown"));

			// removing more than is held empties the entry and drops it from the save
			InventoryManager.RemoveInventoryItem("wheat", 10);
			Assert.Equal(0L, Count("wheat"));
			Assert.False(gs.data.Data.Has(TalroraDataManager.State, "inventory.wheat"));
		}

		[Fact]
		public void PendingChangesAreRedeemedAtStart()
		{
			// The pending changes are keyed by id: g1 adds 2 wheat and g2 takes 30 soft.
			Start(@"{'account': {'currencies': {'soft': 50}}, 'inventory': {'wheat': {'count': 3}},
				'pendingitemchanges': {'g1': {'itemid': 'wheat', 'changeamtkey': 2, 'category': 'Gift', 'action': 'Collect', 'src': 'friend'},
					'g2': {'itemid': 'soft', 'changeamtkey': -30, 'category': 'Fix', 'action': 'Use', 'src': 'support'}}}");

			InventoryManager.RedeemAllPending();

			// 3+2=5 wheat and 50-30=20 soft, and the pending section is removed once redeemed.
			Assert.Equal(5L, Count("wheat"));
			Assert.Equal(20, PlayerModel.Instance.CurrencyBalance("soft"));
			Assert.False(gs.data.Data.Has(TalroraDataManager.State, "pendingitemchanges"));
		}

		[Fact]
		public void XpPastTheLastThresholdStopsAtMaxLevelGrantingEachLevelOnce()
		{
			Start();
			var player = PlayerModel.Instance;

			// 100 XP passes both thresholds (10 and 30) in one add, so DeltaLevel is 2 and the
			// level stops at the last curve entry, 3. The cap becomes 300 and premium becomes
			// 3+5=8, since only level 2 carries a reward.
			var context = InventoryManager.AddInventoryItem("xp", 100, null) as XpDeltaContext;
			Assert.Equal(2L, context.DeltaLevel);
			Assert.Equal(3, player.MaxLevel);
			Assert.Equal(3, player.Level);
			Assert.Equal(300, player.CoinCapacity);
			Assert.Equal(8, player.CurrencyBalance("premium"));

			// More XP at the top level moves no level and grants no reward again.
			Assert.Equal(0L, player.AddXp(50).DeltaLevel);
			Assert.Equal(3, player.Level);
			Assert.Equal(8, player.CurrencyBalance("premium"));
		}

		[Fact]
		public void FastForwardingAnEpicQuestGrantsEachSubQuestsRewardsOnce()
		{
			Start();
			TalroraQuestManager.RunCommandChains = false;
			TalroraQuestManager.Begin();
			try
			{
				bool done = false;
				// The completion callback runs before FastForwardThroughEpicQuest returns, since
				// done is checked right after.
				TalroraQuestManager.FastForwardThroughEpicQuest("farm", () => done = true);

				Assert.True(done);
				Assert.True(new[] { "harvest", "deliver", "rush", "farm" }.All(TalroraQuestManager.IsQuestCompleted));
				// harvest 20 + deliver 7 + rush 9; rush's 2 nails are given by its requirement, then taken once; harvest gives 1
				Assert.Equal(86, PlayerModel.Instance.CurrencyBalance("soft"));
				Assert.Equal(6L, Count("nail"));
				Assert.Empty(Host.Exceptions);
			}
			finally
			{
				TalroraQuestManager.End();
			}
		}
	}
}
