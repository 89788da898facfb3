/*
 * Checks that game code reads config and writes state through GS. It covers item defs read from
 * config, inventory and currency edits reported as state paths and surviving a restart, a quest
 * that unlocks and completes on its evals, and defaults for missing paths. Each test starts the
 * game from Sections plus its own goods, currency items and quests. Dispose tears down the quest
 * manager and GS before the shared teardown runs.
 */
using System.Collections.Generic;
using System.Linq;
using gs;
using Talrora.DataModel;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Gs
{
	/// <summary>Config and state read and written through gs.data.Data by the game's defs, models and quest manager.</summary>
	public class GsDataTests : EngineTest
	{
		/// <summary>The sections the managers load at start, empty.</summary>
		internal const string Sections = @"""debrisclearers"": {}, ""buildings"": {}, ""characters"": {}, ""buildingmaterials"": {}, ""buildingupgradematerials"": {}, ""fishingtools"": {}, ""fish"": {}, ""lockboxes"": {}, ""rushcurvemultipliers"": {}, ""buildingbonustypes"": {}, ""buildingbonuses"": {}, ""buildingbonusrequirements"": {}, ""buildingbonusreqcurves"": {}, ""kittenbonuses"": {}, ""lockboxthemes"": {}, ""lockboxqualities"": {}, ""fishspawncurves"": {}, ""placeablespawners"": {}, ""region"": {}, ""characterbark"": {}, ""shop"": {}, ""shopitems"": {}, ""trains"": {}, ""clandefaults"": {""settingid"": ""s""}, ""clansettings"": {""s"": {}}, ""clanroles"": {}, ""clanpermission"": {}, ""leagues"": {}, ""tasks"": [], ""taskpoints"": {}, ""tasktypeinfo"": {}, ""buildingupgradescurve"": {}, ""storageupgradecurve"": {}, ""productionbuildingslots"": {}, ""globals"": {}, ""rushcurve"": [], ""softcurrencyconversioncurve"": [], ""world"": {""placeables"": {}, ""celltypes"": {}, ""worlds"": {}, ""sectors"": {}}, ";
		/// <summary>
		/// q1 unlocks at account level 2 and completes when the wheat count reaches its target of
		/// 3, granting 20 soft. q2 unlocks on q1's state, and its completion eval is false, so once
		/// it opens it stays in progress.
		/// </summary>
		const string Config = "{" + Sections + @"""goods"": {""wheat"": {""sellprice"": 3, ""storagetype"": ""goods"", ""premiumcurrencycost"": 2}},
			""miscitems"": {""soft"": {""typeoverride"": ""Currency""}, ""premium"": {""typeoverride"": ""Currency""}, ""xp"": {""typeoverride"": ""XP""}},
			""__gs"": {""quests"": {
				""q1"": {""questmodeltype"": ""epic"", ""activatemethod"": ""push"", ""unlock"": {""eval"": ""account.level >= 2""},
					""completion"": {""c1"": {""eval"": ""inventory.wheat.count"", ""target"": 3}}, ""rewards"": {""r1"": {""type"": ""soft"", ""value"": 20}}},
				""q2"": {""questmodeltype"": ""epic"", ""activatemethod"": ""push"", ""unlock"": {""eval"": ""quests.q1.state >= 4""},
					""completion"": {""c1"": {""eval"": ""false""}}}}}}";
		/// <summary>
		/// Level 1 keeps q1 locked at start, and 10 soft is the base for the balances checked
		/// below.
		/// </summary>
		const string State = @"{""account"": {""level"": 1, ""currencies"": {""soft"": 10}}}";

		/// <summary>
		/// The quest manager is disposed and GS reset before EngineTest.Dispose runs its own
		/// teardown.
		/// </summary>
		public override void Dispose()
		{
			TalroraQuestManager.Dispose();
			GS.Reset();
			base.Dispose();
		}

		[Fact]
		public void ADefReadsConfigAndModelsWriteStateThatUpdateCommitsAndAStartReloads()
		{
			TestGame.Start(Config, State);
			var wheat = ItemManager.GetItemDef("wheat");
			Assert.Equal(3, wheat.SellPrice);
			Assert.Equal(2, wheat.PremiumCurrencyCost);
			Assert.Equal(ItemDef.ItemType.Currency, ItemManager.GetItemType("soft"));

			// This Update before subscribing flushes the changes made by the start, so the list
			// collects only the paths from the edits below.
			GS.Api.Update();
			var changed = new List<string>();
			GS.Api.OnStateChange += (s, e) => changed.AddRange(((StateChangeEventArgs)e).Paths);
			InventoryManager.AddInventoryItem("wheat", 2).Apply();
			PlayerModel.Instance.CurrencyAdd("soft", 5, "soft", true);
			GS.Api.Update();
			Assert.Contains("account.currencies.soft", changed);
			Assert.Contains("inventory.wheat", changed);

			// Starting again with the same State string still yields 2 wheat and 15 soft (10 + 5),
			// so this start reads back the state committed by the earlier run rather than the
			// State argument.
			GS.Reset();
			TestGame.Start(Config, State);
			Assert.Equal(2, InventoryManager.InventoryItemCount("wheat"));
			Assert.Equal(15, PlayerModel.Instance.CurrencyBalance("soft"));
		}

		[Fact]
		public void AQuestUnlocksOnItsEvalAndCompletesOnItsProgressGrantingItsReward()
		{
			TestGame.Start(Config, State);
			TalroraQuestManager.LoadDefs();
			// With command chains off, only the checks run. Begin then needs a frame before q1's
			// lock state can be read.
			TalroraQuestManager.RunCommandChains = false;
			TalroraQuestManager.Begin();
			Host.Frame();
			Assert.True(TalroraQuestManager.IsQuestLocked("q1"));

			PlayerModel.Instance.OverrideLevel(2);
			TalroraQuestManager.RunChecks();
			Host.Frame();
			Assert.True(TalroraQuestManager.IsQuestInProgress("q1"));

			InventoryManager.AddInventoryItem("wheat", 3).Apply();
			Host.Frame();
			Assert.True(TalroraQuestManager.IsQuestCompleted("q1"));
			// 10 soft at start plus q1's reward of 20 gives 30.
			Assert.Equal(30, PlayerModel.Instance.CurrencyBalance("soft"));
			Assert.True(TalroraQuestManager.IsQuestInProgress("q2"));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void MissingPathsReadAsDefaultsSetMakesParentsAndNumbersConvert()
		{
			// sellprice is 3.0 here, a floating-point value in the JSON, yet it still reads back
			// as 3.
			TestGame.Start("{" + Sections + @"""goods"": {""wheat"": {""sellprice"": 3.0}}, ""miscitems"": {""premium"": {""typeoverride"": ""Currency""}}, ""__gs"": {""quests"": {}}}",
				@"{""account"": {""level"": 3}}");
			Assert.Equal(0, PlayerModel.Instance.CurrencyBalance("premium"));
			Assert.Equal(0, InventoryManager.InventoryItemCount("wheat"));
			Assert.Equal(3, PlayerModel.Instance.Level);
			Assert.Equal(3, ItemManager.GetItemDef("wheat").SellPrice);

			PlayerModel.Instance.CurrencyAdd("premium", 4, "premium", true);
			InventoryManager.AddInventoryItem("wheat", 2).Apply();
			// Removing 5 from 2 wheat does not leave a negative count: the inventory path is gone
			// and the count reads 0.
			InventoryManager.RemoveInventoryItem("wheat", 5);
			// State had no currencies entry, so adding 4 created account.currencies.premium, and
			// it reads back as a long.
			Assert.Equal(4L, gs.data.Data.Get<long>(GS.Api.State, "account.currencies.premium"));
			Assert.False(gs.data.Data.Has(GS.Api.State, "inventory.wheat"));
			Assert.Equal(0, InventoryManager.InventoryItemCount("wheat"));
		}
	}
}
