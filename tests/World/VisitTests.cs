using System.Collections.Generic;
using Core;
using gs.data;
using Talrora.GameStates;
using Talrora.GameStates.Visit;
using Talrora.GameStates.World;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.World
{
	/// <summary>
	/// A visit: from the World state to another player's farm, loaded from the game server (GetWorldStateOp), shown
	/// read-only, and back.
	/// </summary>
	public class VisitTests : EngineTest
	{
		/// <summary>
		/// Leaves the world so the managers' static state does not carry into the next test.
		/// </summary>
		public override void Dispose()
		{
			WorldScene.Exit();
			base.Dispose();
		}

		[Fact]
		public void AFriendsFarmIsLoadedFromTheServerShownReadOnlyAndLeft()
		{
			// the friend's saved world on the game server: region r2 unlocked, p_farm1 moved to cell 16
			var friend = JSON.Parse<Dictionary<string, object>>(Resources.Load<TextAsset>("Tests/World/state").text);
			// The friend's state differs from the player's own, so what the visit shows can be
			// told apart.
			Data.Set(friend, "world.unlockedregions.r2", true);
			Data.Set(friend, "world.sectors.s1.grids.g1.placeables.p_farm1.anchorcellindex", 16L);
			Data.Set(friend, "world.name", "Friendville");
			WorldState world = WorldScene.Enter();
			// Must be published before the visit event, since the visit loads the friend's world
			// from the game server.
			gs.server.LocalGameServer.Instance.Publish("friend", friend);

			world.Container.DispatchEvent(WorldUI.ON_VISIT_WORLD_EVENT, new PropertyContainer("worldName", "default", "userId", "friend"));
			// The state change is asynchronous. At most 100 frames are waited, then the type
			// assert below reports a load that never finished.
			for (int i = 0; i < 100 && !(TalroraGameStateController.Instance.CurrentState is VisitState); i++) Host.Frame();
			Host.Advance(1f);

			WorldScene.AssertNoExceptions();
			var visit = Assert.IsType<VisitState>(TalroraGameStateController.Instance.CurrentState);
			Assert.True(RegionManager.IsRegionUnlocked("r2"));
			Assert.Equal(16, PlaceableManager.GetPlaceable("p_farm1").AnchorCellIndex);
			// The contact's user id is the "userId" passed with the visit event.
			Assert.Equal("friend", visit.Container.Contact.UserId);
			// read-only: the player's own save is untouched
			Assert.False(TalroraDataManager.State.Has("world.unlockedregions.r2"));

			UICamera.Tap(visit.Container.transform.Find("Foreground/ExitButton").gameObject);
			for (int i = 0; i < 100 && !(TalroraGameStateController.Instance.CurrentState is WorldState); i++) Host.Frame();
			Host.Advance(1f);

			WorldScene.AssertNoExceptions();
			Assert.IsType<WorldState>(TalroraGameStateController.Instance.CurrentState);
			// Back home, r2 is locked again and p_farm1 is back at cell 0: the player's own world
			// is shown again, not the friend's.
			Assert.False(RegionManager.IsRegionUnlocked("r2"));
			Assert.Equal(0, PlaceableManager.GetPlaceable("p_farm1").AnchorCellIndex);
		}

		[Fact]
		public void AFriendsRepairedWellVisitedFromTheBootShowsItsArrow()
		{
			// the friend's shipped farm, its old well repaired into a well not yet tapped
			var friend = JSON.Parse<Dictionary<string, object>>(Resources.Load<TextAsset>("Data/state0").text);
			Data.Set(friend, "world.sectors.s1.grids.g1.placeables.p_oldwell.placeableid", "well");
			Data.Set(friend, "world.sectors.s1.grids.g1.placeables.p_oldwell.building", new Dictionary<string, object> { { "buildingdefid", "well" }, { "tier", 1L }, { "buildingstate", "Repaired" } });
			// Published after entry and before the visit event, like the other test.
			WorldState world = Talrora.Tests.Player.ShippedWorld.Enter();
			gs.server.LocalGameServer.Instance.Publish("friend", friend);

			world.Container.DispatchEvent(WorldUI.ON_VISIT_WORLD_EVENT, new PropertyContainer("worldName", "default", "userId", "friend"));
			for (int i = 0; i < 100 && !(TalroraGameStateController.Instance.CurrentState is VisitState); i++) Host.Frame();
			Host.Advance(1f);

			AssertNoExceptions();
			Assert.IsType<VisitState>(TalroraGameStateController.Instance.CurrentState);
			// the visit state does not load the arrow with its assets, as the World state does: it is loaded when made
			Assert.Same(PlaceableManager.GetPlaceable("p_oldwell").Building.transform, Object.FindObjectOfType<Talrora.UI.UIBouncingArrow>().Target);
		}
	}
}
