using System.Linq;
using Core;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Tests.World;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Talrora.Tests.Buildings
{
	public class BuildingActionTests : EngineTest
	{
		readonly ITestOutputHelper output;
		WorldState world;

		public BuildingActionTests(ITestOutputHelper output)
		{
			this.output = output;
			ServerTimestampManager.TimeOffsetSeconds = 0;
			world = WorldScene.Enter("Tests/Buildings/config", "Tests/Buildings/state");
		}

		public override void Dispose()
		{
			ServerTimestampManager.TimeOffsetSeconds = 0;
			WorldScene.Exit();
			base.Dispose();
		}

		[Fact]
		public void EnterWorld()
		{
			for (int i = 0; i < 10; i++) Host.Frame();
			output.WriteLine("state " + world.ActionStateMachine.CurrentState);
			foreach (var id in new[] { "p_farm", "p_bakery", "p_rock", "p_tree", "p_pond" })
			{
				var p = PlaceableManager.GetPlaceable(id);
				output.WriteLine(id + " " + (p == null ? "null" : p.Building + " " + p.CachedTransform.position + " layer " + p.gameObject.layer + " colliders " + p.GetComponentsInChildren<Collider>().Length));
			}
			output.WriteLine(string.Join("\n", Host.Exceptions.Select(e => e.ToString())));
		}
	}
}
