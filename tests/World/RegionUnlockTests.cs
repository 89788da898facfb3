using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Regions;
using Talrora.Managers;
using Talrora.UI.Popup;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.World
{
	/// <summary>
	/// The shipped world (player/'s boot): region r2 beside r1 is locked (600 coins, 2 wheat, level 1; the player has
	/// 500 coins); a tap on its fog opens the unlock menu.
	/// </summary>
	public class RegionUnlockTests : EngineTest
	{
		/// <summary>
		/// Tapping Unlock with 500 of the 600 coins does not unlock: r2 stays locked, no coins are
		/// taken, and a spend-gems popup is shown instead.
		/// </summary>
		[Fact]
		public void TheLockedRegionsFogOpensItsMenuWhichAsksGemsForTheMissingCoinsThenUnlocksTheRegion()
		{
			WorldState world = Talrora.Tests.Player.ShippedWorld.Enter();
			Collider fog = Object.FindObjectOfType<LockedStateObjectTouchProxy>().GetComponent<Collider>();
			// The fog is tapped on screen at its collider's centre, projected through the world
			// camera, rather than by passing its object.
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(fog.bounds.center));
			Host.Advance(1f);
			AssertNoExceptions();
			Assert.IsType<UnlockRegionAction>(world.ActionStateMachine.CurrentState);
			// Read before paying, so the gem spend can be checked.
			int gems = PlayerModel.Instance.CurrencyBalance("premium");

			UICamera.Tap(WorldUI.Instance.GetComponentInChildren<RegionUnlockMenu>().transform.Find("UnlockButton").gameObject);
			Host.Advance(1f);
			AssertNoExceptions();
			Assert.False(RegionManager.IsRegionUnlocked("r2"));
			Assert.Equal(500, PlayerModel.Instance.CurrencyBalance("soft"));

			// the missing coins are offered for gems: paying unlocks the region, its coins and wheat are taken and its fog goes
			UICamera.Tap(Object.FindObjectOfType<SpendToContinuePopup>().transform.Find("SpendButton").gameObject);
			Host.Advance(2f);
			AssertNoExceptions();
			Assert.True(RegionManager.IsRegionUnlocked("r2"));
			// All 500 coins held are taken, and gems cover the other 100.
			Assert.Equal(0, PlayerModel.Instance.CurrencyBalance("soft"));
			// 3 remain once the region's 2 wheat are taken.
			Assert.Equal(3, InventoryManager.InventoryItemCount("wheat"));
			Assert.Equal(gems - 1, PlayerModel.Instance.CurrencyBalance("premium")); // the missing sixth of the region's 10 gems
			Assert.Equal(10, PlayerModel.Instance.Xp);
			Assert.True(Object.FindObjectOfType<LockedStateObjectTouchProxy>() == null, "the fog is still there");
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
		}
	}
}
