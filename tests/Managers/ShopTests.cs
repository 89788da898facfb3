/*
 * Runs one IAP purchase twice through IAPManager after the platform store is initialized. The
 * first attempt fails with PurchasingUnavailable and leaves 20 premium and 10 wheat. After
 * SetPurchaseForTest, the success callback gets the product id. Both callbacks run before
 * TryPurchase returns, since the asserts follow it directly.
 */
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Tracking;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Talrora.Tests.Managers
{
	public class ShopTests : ManagersTest
	{
		[Fact]
		public void AnIAPPurchaseIsAnsweredUnpaid()
		{
			Start();
			IAPManager iap = IAPManager.Instance;
			iap.InitializePlatformStore();
			Assert.True(iap.Initialized);

			string failedId = null;
			PurchaseFailureReason reason = PurchaseFailureReason.Unknown;
			iap.TryPurchase("gems_small", (id, context) => Assert.Fail("paid"), (id, why) => { failedId = id; reason = why; });
			Assert.Equal("gems_small", failedId);
			Assert.Equal(PurchaseFailureReason.PurchasingUnavailable, reason);
			Assert.Equal(20, PlayerModel.Instance.CurrencyBalance("premium"));
			Assert.Equal(10, InventoryManager.InventoryItemCount("wheat"));

			// A purchase this test lets through grants the bundle: its gems and bonus items
			StandInStore.SetPurchaseForTest("com.talrora.gems_small");
			string paidId = null;
			iap.TryPurchase("gems_small", (id, context) => paidId = id, (id, why) => Assert.Fail(why.ToString()));
			Assert.Equal("gems_small", paidId);
			// 20 premium held plus the bundle's 100.
			Assert.Equal(120, PlayerModel.Instance.CurrencyBalance("premium"));
			// 10 wheat plus the bundle's bonus of 3.
			Assert.Equal(13, InventoryManager.InventoryItemCount("wheat"));
			Assert.Equal(1, ActionTracker.GetTrackCount("bundlespurchased.gems_small"));
			Assert.Empty(Host.Exceptions);
		}
	}
}
