/*
 * Checks the tracking fields that the inventory and purchase paths hand to GS analytics, and that
 * a debug console item runs its method. Both tests start the game from the shared empty sections
 * plus two goods, a rod priced in premium currency and currency items. LastEvent and AssertFields
 * read back the most recent event for each hook, and ConsoleAction finds a console row by its
 * shown name.
 */
using System.Collections.Generic;
using System.Linq;
using gs;
using Talrora.AsyncTasks;
using Talrora.DataModel;
using Talrora.DebugConsole;
using Talrora.GameStates.World.Fishing;
using Talrora.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Talrora.Tests.ConsoleJobs
{
	/// <summary>Tracking events reaching GS analytics from the game's inventory and purchase paths; debug console methods run by id.</summary>
	public class AnalyticsConsoleTests : EngineTest
	{
		/// <summary>
		/// Sections supplies the sections the managers load at start. The rod's premiumcurrencycost
		/// of 5 is what the purchase test expects to be taken from the 12 premium in State.
		/// </summary>
		const string Config = "{" + Talrora.Tests.Gs.GsDataTests.Sections + @"""goods"": {""wheat"": {""storagetype"": ""goods""}, ""corn"": {""storagetype"": ""goods""}},
			""fishingtools"": {""rod"": {""premiumcurrencycost"": 5}},
			""miscitems"": {""soft"": {""typeoverride"": ""Currency""}, ""premium"": {""typeoverride"": ""Currency""}, ""xp"": {""typeoverride"": ""XP""}}, ""__gs"": {""quests"": {}}}";
		const string State = @"{""account"": {""level"": 2, ""currencies"": {""soft"": 10, ""premium"": 12}}}";

		/// <summary>
		/// Last throws when no event was recorded for the hook, so a missing event fails the test
		/// here rather than at a field check.
		/// </summary>
		static IDictionary<string, object> LastEvent(string hook)
		{
			return GS.Api.Analytics.Events.Last(e => e.Key == hook).Value;
		}

		/// <summary>
		/// Takes alternating keys and values, so an odd-length list indexes past its end. The
		/// expected values are boxed, so an int such as 2 only equals an int field, not a long one.
		/// </summary>
		static void AssertFields(IDictionary<string, object> fields, params object[] keysAndValues)
		{
			for (int i = 0; i < keysAndValues.Length; i += 2) Assert.Equal(keysAndValues[i + 1], fields[(string)keysAndValues[i]]);
		}

		[Fact]
		public void AnInventoryAddAndAPurchaseSendTheirTrackingEvents()
		{
			TestGame.Start(Config, State, analytics: true);
			InventoryManager.AddLootInventoryItem("wheat", 2, "Lockbox", "Open", "box_1").Apply();
			AssertFields(LastEvent("GAME_BONUS"), "item_id", "wheat", "item_qty", 2, "category", "Lockbox", "action", "Open", "src", "box_1",
				"level_cd", 2, "sc_bal", 10, "hc_bal", 12);

			var shop = new GameObject("FishingShopUI").AddComponent<FishingShopMenu>();
			shop.Init("rod", null);
			shop.OnBuyButtonClicked();
			// 12 premium minus the rod's cost of 5 leaves 7.
			Assert.Equal(7, PlayerModel.Instance.CurrencyBalance("premium"));
			Assert.Equal(1, InventoryManager.InventoryItemCount("rod"));
			AssertFields(LastEvent("GAME_ITEM_BUY"), "item_id", "rod", "item_qty", 1, "currency_cd", "Gems", "amount", 5, "category", "Fishing",
				"action", "Missing resource", "src", "rod", "hc_bal", 7);
			AssertFields(LastEvent("GAME_BONUS"), "item_id", "rod", "action", "Purchase", "category", "Fishing");
			Assert.Empty(Host.Exceptions);
		}

		static DebugConsoleMethodEditor ConsoleAction(string name)
		{
			// Single throws if no row or several rows carry that name. The true argument also
			// searches rows on inactive objects.
			var item = Talrora.DebugConsole.DebugConsole.Instance.GetComponentsInChildren<ConsoleItem>(true).Single(i => i.transform.FindChild("NamePanel/NameText").GetComponent<Text>().text == name);
			return (DebugConsoleMethodEditor)item.BaseValueEditor;
		}

		[Fact]
		public void ConsoleMethodsRunByTheirId()
		{
			TestGame.Start(Config, State);
			ConsoleAction("add-one-of-each-good-to-inventory").OnAction();
			Assert.Equal(1, InventoryManager.InventoryItemCount("wheat"));
			Assert.Equal(1, InventoryManager.InventoryItemCount("corn"));
			Assert.Empty(Host.Exceptions);
		}
	}
}
