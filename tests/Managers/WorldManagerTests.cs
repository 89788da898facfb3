/*
 * Starts the game twice, the second time with the farm shop item's coin cost changed from 120 to
 * 150, and checks that the second load's definitions win.
 */
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Managers
{
	public class WorldManagerTests : EngineTest
	{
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
