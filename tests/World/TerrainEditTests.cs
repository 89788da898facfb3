/*
 * The tests enter the shipped world in the constructor, open the terrain drawer from the HUD
 * button, choose an item and tap a grid cell, then check the cell, the saved state and the
 * balance. The Tap helper taps a GameObject, runs one second and checks that no exceptions were
 * logged. One fact covers the paid path and closing the drawer; the other covers an item whose
 * level is above the player's.
 */
using System.Linq;
using gs.data;
using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.UI.Popup;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.World
{
	/// <summary>
	/// The shipped world (player/'s boot, state0/config0): the HUD's terrain button opens the terrain drawer, an item
	/// chosen in it paints the tapped cell, the drawer's close button ends the edit. config0's terrain: category "grass"
	/// (the cell type), items "flowers" (10 coins) and "meadow" (5 gems, level 50).
	/// </summary>
	public class TerrainEditTests : EngineTest
	{
		readonly WorldState world;

		/// <summary>
		/// xUnit builds a new instance for each fact, so each fact starts from a freshly entered
		/// world in the idle action.
		/// </summary>
		public TerrainEditTests()
		{
			world = Talrora.Tests.Player.ShippedWorld.Enter();
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
		}

		/// <summary>
		/// The one second of advance lets the tap's effects run before the caller asserts.
		/// </summary>
		static void Tap(GameObject target)
		{
			UICamera.Tap(target);
			Host.Advance(1f);
			AssertNoExceptions();
		}

		[Fact]
		public void AnItemChosenInTheTerrainDrawerPaintsTheTappedCellForItsCost()
		{
			WorldUI ui = WorldUI.Instance;
			Tap(ui.transform.Find("Foreground/ShopRegion/TerrainButton").gameObject);
			Assert.IsType<EditTerrainAction>(world.ActionStateMachine.CurrentState);
			TerrainDrawer drawer = ui.TerrainDrawer;
			Assert.True(drawer.gameObject.activeInHierarchy);
			TerrainDrawerItem[] items = drawer.GetComponentsInChildren<TerrainDrawerItem>();
			// The first drawer item has no terrain definition, so the expected ids start with
			// null, followed by config0's two items.
			Assert.Equal(new[] { null, "flowers", "meadow" }, items.Select(item => item.TerrainItemDef == null ? null : item.TerrainItemDef.Id));

			Tap(items[1].gameObject);
			// The balance is read after the item is chosen, so the check below measures only the
			// painting: flowers costs 10, so 500 coins would become 490.
			int coins = PlayerModel.Instance.CurrencyBalance("soft");
			Cell cell = GridManager.GetGrid("g1").GetCellAtIndex(73); // a free cell of the unlocked region r1
			// The cell is tapped at its screen point, so this step cannot use the Tap helper,
			// which takes a GameObject.
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(cell.Position));
			Host.Advance(1f);
			AssertNoExceptions();
			Assert.Equal("flowers", cell.CellTypePrefabId);
			Assert.Equal("grass", cell.CellTypeId);
			// The painted prefab id must also be written into the saved state under the cell's
			// path.
			Assert.Equal("flowers", TalroraDataManager.State.Get<string>("world.sectors.s1.grids.g1.cells.73.celltypeprefabid"));
			Assert.Equal(coins - 10, PlayerModel.Instance.CurrencyBalance("soft"));

			Tap(drawer.transform.Find("CloseButton").gameObject);
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
			Assert.False(drawer.gameObject.activeInHierarchy);
		}

		[Fact]
		public void AnItemAboveThePlayersLevelIsRefusedWithAPopupAndPaintsNothing()
		{
			WorldUI ui = WorldUI.Instance;
			Tap(ui.transform.Find("Foreground/ShopRegion/TerrainButton").gameObject);
			TerrainDrawerItem meadow = ui.TerrainDrawer.GetComponentsInChildren<TerrainDrawerItem>()[2];
			// Precondition: meadow needs level 50, above the player's level, or the refusal would
			// not happen.
			Assert.True(PlayerModel.Instance.Level < meadow.TerrainItemDef.AccountLevelRequired);
			int gems = PlayerModel.Instance.CurrencyBalance("premium");

			Tap(meadow.gameObject);
			GenericPopup popup = TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<GenericPopup>();
			Assert.True(popup != null && popup.Showing, "no refusal popup");
			// After the popup is dismissed, the cell tap must leave the prefab id empty and the
			// gems unspent.
			Tap(popup.transform.Find("Button1").gameObject);
			Cell cell = GridManager.GetGrid("g1").GetCellAtIndex(73);
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(cell.Position));
			Host.Advance(1f);
			AssertNoExceptions();
			Assert.Equal("", cell.CellTypePrefabId);
			Assert.Equal(gems, PlayerModel.Instance.CurrencyBalance("premium"));
		}
	}
}
