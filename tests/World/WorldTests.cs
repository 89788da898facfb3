/*
 * Each fact builds the test world directly with WorldScene.Load, without going through a game
 * state. The facts check the built grid, regions and farms, unlocking r2 through its menu, and a
 * kitten granted as loot.
 */
using System.Linq;
using gs.data;
using Core.AssetManager;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.World
{
	/// <summary>
	/// The world of tests/Resources/Tests/World: one sector, an 8x4 grid g1, region r1 (unlocked, columns 0-3) and
	/// r2 (locked, columns 4-7: 100 coins, 20 XP), a farm in each; the player has 500 coins.
	/// </summary>
	public class WorldTests : EngineTest
	{
		public override void Dispose()
		{
			// The managers keep static state, so without Exit the next fact would start on this
			// fact's world.
			WorldScene.Exit();
			base.Dispose();
		}

		[Fact]
		public void WorldManagerBuildsTheWorldFromConfigAndState()
		{
			var world = WorldScene.Load();

			Assert.Same(world, WorldManager.CurrentWorld);
			Grid grid = Assert.Single(world.GetAllGrids());
			Assert.Equal("g1", grid.Id);
			// An 8x4 grid gives 32 cells.
			Assert.Equal(32, grid.Cells.Count);
			Assert.Same(grid, GridManager.GetGrid("g1"));
			Assert.True(RegionManager.IsRegionUnlocked("r1"));
			Assert.False(RegionManager.IsRegionUnlocked("r2"));
			foreach (string id in new[] { "p_farm1", "p_farm2" })
			{
				Placeable placeable = PlaceableManager.GetPlaceable(id);
				Assert.NotNull(placeable);
				Assert.Equal("farm", placeable.Building.Model.BuildingDef.Id);
				// Each farm's anchor cell must name that farm as its placeable.
				Assert.Equal(id, grid.GetCellAtIndex(placeable.AnchorCellIndex).PlaceableId);
			}
		}

		[Fact]
		public void RegionUnlockMenuSpendsTheCostAndGrantsTheXp()
		{
			WorldScene.Load();
			bool closed = false;
			AssetManager.Instance.LoadAssetSync(RegionUnlockMenu.ASSET_ID);
			var menu = AssetManager.Instance.Instantiate<GameObject>(RegionUnlockMenu.ASSET_ID).GetComponent<RegionUnlockMenu>();
			// The callback records the menu's close, which must happen after a successful unlock.
			menu.Init(() => closed = true, "r2");

			UICamera.Tap(menu.transform.Find("UnlockButton").gameObject);
			Host.Frame();

			WorldScene.AssertNoExceptions();
			Assert.True(closed);
			Assert.True(RegionManager.IsRegionUnlocked("r2"));
			Assert.Equal(true, TalroraDataManager.State.Get<bool>("world.unlockedregions.r2"));
			// r2 costs 100 coins, so 500 becomes 400; the 20 XP are r2's grant.
			Assert.Equal(400, PlayerModel.Instance.CurrencyBalance("soft"));
			Assert.Equal(20, PlayerModel.Instance.Xp);
		}

		[Fact]
		public void AKittenIsCreatedThenLevelledByADuplicate()
		{
			WorldScene.Load();

			InventoryManager.AddLootInventoryItem("kitten1", 1, "test", "loot").Apply();
			// The first grant gets a frame before the kitten is looked up, but the duplicate's
			// level-up is checked with no frame in between.
			Host.Frame();
			Assert.NotNull(KittenManager.GetKitten("kitten1"));
			Assert.Equal(1, KittenManager.GetKittenModel("kitten1").CurrentLevel);

			InventoryManager.AddLootInventoryItem("kitten1", 1, "test", "loot").Apply();
			Assert.Equal(2, KittenManager.GetKittenModel("kitten1").CurrentLevel);
			Assert.Equal(2L, TalroraDataManager.State.Get<long>("world.kittens.kitten1.level"));
			WorldScene.AssertNoExceptions();
		}
	}
}
