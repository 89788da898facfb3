using gs.data;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.World
{
	/// <summary>
	/// Placeables bought, placed and moved in the World state through the player's touches: the HUD shop
	/// button, a shop item dragged out onto the farm, a long press then a drag on a placeable, the edit menu's buttons.
	/// The world of tests/Resources/Tests/World: region r1 = columns 0-3 of grid g1 (p_farm1 on cells 0,1,8,9),
	/// r2 = columns 4-7, locked (p_farm2 on 6,7,14,15); the farm costs 10 coins in the shop, the player has 500.
	/// </summary>
	public class PlaceableEditTests : EngineTest
	{
		/// <summary>
		/// Each key below is appended to this path: the placeable id, then its field.
		/// </summary>
		const string PlaceablesPath = "world.sectors.s1.grids.g1.placeables.";
		readonly WorldState world;
		readonly WorldUI ui;

		public PlaceableEditTests()
		{
			world = WorldScene.Enter();
			WaitForIdle();
			ui = Object.FindObjectOfType<WorldUI>();
		}

		/// <summary>
		/// xUnit calls Dispose after each test, and the scene is left before the base teardown
		/// runs.
		/// </summary>
		public override void Dispose()
		{
			WorldScene.Exit();
			base.Dispose();
		}

		void WaitForIdle()
		{
			// The world gets at most 100 frames to reach IdleAction; if it doesn't, the assert
			// fails instead of the test hanging.
			for (int i = 0; i < 100 && !(world.ActionStateMachine.CurrentState is IdleAction); i++) Host.Frame();
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
		}

		static Vector2 ScreenAt(Vector3 position)
		{
			return WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(position);
		}

		static Grid G1 { get { return GridManager.GetGrid("g1"); } }
		static int Coins { get { return PlayerModel.Instance.CurrencyBalance("soft"); } }

		/// <summary>The HUD's shop button.</summary>
		void OpenShop()
		{
			UICamera.Tap(ui.transform.Find("Foreground/ShopRegion/ShopButton").gameObject);
			Host.Frame();
			Assert.IsType<AddPlaceableAction>(world.ActionStateMachine.CurrentState);
		}

		/// <summary>The farm dragged up out of the shop and let go over 'position' (null: over the shop, beside the item).</summary>
		void DragFarmOutOfShop(Vector3? position)
		{
			GameObject item = ui.PlaceableShop.GetShopItemById("shop_farm").gameObject;
			Vector2 start = UICamera.currentCamera.WorldToScreenPoint(item.transform.position);
			UICamera.Press(item, start);
			// The item is moved up first, then on to the target.
			UICamera.Move(start + new Vector2(0, 50));
			UICamera.Move(position != null ? ScreenAt(position.Value) : start + new Vector2(300, 50));
			UICamera.Release();
			Host.Frame();
		}

		/// <summary>A finger down on the placeable.</summary>
		static void Touch(Placeable placeable)
		{
			if (placeable.GetComponent<BoxCollider>() == null)
			{
				// the touch box of the placeable (its prefab does not hold one yet)
				placeable.gameObject.AddComponent<BoxCollider>().size = new Vector3(placeable.CellWidth, 1, placeable.CellHeight);
				placeable.gameObject.layer = LayerMask.NameToLayer("Placeable");
			}
			UICamera.Press(null, ScreenAt(placeable.transform.position));
		}

		/// <summary>A finger held on the placeable until the edit begins.</summary>
		void LongPress(Placeable placeable)
		{
			Touch(placeable);
			// Holding the finger for 1.5 s begins the edit.
			Host.Advance(1.5f);
			Assert.IsType<EditPlaceableAction>(world.ActionStateMachine.CurrentState);
		}

		/// <summary>The finger down on the placeable drags it to 'position' and lets go.</summary>
		static void DragTo(Placeable placeable, Vector3 position)
		{
			UICamera.Move(ScreenAt(placeable.transform.position) + new Vector2(0, 25));
			UICamera.Move(ScreenAt(position));
			UICamera.Release();
			Host.Frame();
		}

		void TapEditMenu(string button)
		{
			GameObject target = ui.EditPlaceableMenu.transform.Find("Buttons/" + button).gameObject;
			Assert.True(target.activeInHierarchy, button + " is not shown");
			UICamera.Tap(target);
			Host.Frame();
		}

		[Fact]
		public void AFarmBoughtFromTheShopIsPlacedAndPaidFor()
		{
			OpenShop();
			DragFarmOutOfShop(null);
			// Letting go over the shop places nothing.
			Assert.Null(PlaceableManager.GetPlaceable("farm"));
			DragFarmOutOfShop(new Vector3(-1, 0, -1));

			Placeable farm = PlaceableManager.GetPlaceable("farm");
			Assert.NotNull(farm);
			// Rows are 8 cells wide (p_farm1 is on 0,1,8,9), so the 2×2 farm anchored at 18 covers
			// 18, 19, 26 and 27.
			Assert.Equal(18, farm.AnchorCellIndex);
			foreach (int cell in new[] { 18, 19, 26, 27 })
			{
				Assert.Equal("farm", G1.GetCellAtIndex(cell).PlaceableId);
			}
			Assert.Equal(18L, TalroraDataManager.State.Get<long>(PlaceablesPath + "farm.anchorcellindex"));
			// The player pays 500 − 10 = 490.
			Assert.Equal(490, Coins);
			// The inventory count is one more than the 2 that remain after a cancelled purchase.
			Assert.Equal(3, InventoryManager.InventoryItemCount("farm"));
			WorldScene.AssertNoExceptions();
		}

		[Fact]
		public void AFarmIsMovedThroughItsEditMenu()
		{
			Placeable farm = PlaceableManager.GetPlaceable("p_farm1");
			LongPress(farm);
			DragTo(farm, new Vector3(-3, 0, -1));
			TapEditMenu("Confirm");

			// Anchor 16 covers 16, 17, 24 and 25, and cell 0 is freed; moving costs no coins.
			Assert.Equal(16, farm.AnchorCellIndex);
			Assert.Equal("", G1.GetCellAtIndex(0).PlaceableId);
			Assert.Equal("p_farm1", G1.GetCellAtIndex(25).PlaceableId);
			Assert.Equal(16L, TalroraDataManager.State.Get<long>(PlaceablesPath + "p_farm1.anchorcellindex"));
			Assert.Equal(500, Coins);
			WorldScene.AssertNoExceptions();
		}

		[Fact]
		public void PlacementIsRefusedOnAnOccupiedOrALockedCellAndCancellingBuysNothing()
		{
			OpenShop();
			DragFarmOutOfShop(new Vector3(-3, 0, 1));
			Placeable farm = PlaceableManager.GetPlaceable("farm");
			Assert.IsType<EditPlaceableAction>(world.ActionStateMachine.CurrentState);
			// This spot overlaps p_farm1's cells, so the new farm is invalid and p_farm1 keeps
			// cell 0.
			Assert.False(farm.IsValid);
			Assert.Equal("p_farm1", G1.GetCellAtIndex(0).PlaceableId);

			Touch(farm);
			DragTo(farm, new Vector3(1, 0, 1));
			// Cell 4 is in column 4, inside locked region r2, so the farm stays invalid and
			// Confirm is hidden.
			Assert.Equal(4, farm.AnchorCellIndex);
			Assert.False(farm.IsValid);
			Assert.False(ui.EditPlaceableMenu.transform.Find("Buttons/Confirm").gameObject.activeInHierarchy);

			// Cancelling undoes the purchase entirely: the placeable, its cells, its save entry,
			// the coins and the inventory count.
			TapEditMenu("Cancel");
			Assert.Null(PlaceableManager.GetPlaceable("farm"));
			Assert.Equal("", G1.GetCellAtIndex(4).PlaceableId);
			Assert.False(TalroraDataManager.State.Has(PlaceablesPath + "farm"));
			Assert.Equal(500, Coins);
			Assert.Equal(2, InventoryManager.InventoryItemCount("farm"));
			WorldScene.AssertNoExceptions();
		}
	}
}
