/*
 * Builds a 9 by 9 A* grid graph of unit cells, blocks the cells inside given bounds and sends an
 * AITravelToLocation traveller between two points. The first test checks that the traveller goes
 * around a wall. The second checks that after a pause and resume it stays put until the graph is
 * scanned again.
 */
using Pathfinding;
using Talrora.AI;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Commands
{
	public class PathingTests : EngineTest
	{
		static AstarPath Graph(Bounds wall)
		{
			// the world's grid graph, as GridGraphController sets it up, with cells made unwalkable
			var astar = new GameObject("AstarPath").AddComponent<AstarPath>();
			// cutCorners false keeps paths from cutting diagonally past a blocked cell's corner.
			var graph = new GridGraph { width = 9, depth = 9, nodeSize = 1f, cutCorners = false };
			graph.UpdateSizeFromWidthDepth();
			astar.astarData.AddGraph(graph);
			astar.Scan();
			// setWalkability false with modifyWalkability marks every node inside the bounds
			// unwalkable.
			astar.UpdateGraphs(new GraphUpdateObject(wall) { modifyWalkability = true, setWalkability = false });
			return astar;
		}

		static AITravelToLocation Traveller(Vector3 from, Vector3 to)
		{
			var traveller = new GameObject("Kitten");
			traveller.transform.position = from;
			var ai = traveller.AddComponent<AITravelToLocation>();
			ai.Init(null);
			var target = new GameObject("Bowl").transform;
			target.position = to;
			ai.SetTargetLocation(target);
			return ai;
		}

		[Fact]
		public void TravellerWalksAroundABlockedCellToItsTarget()
		{
			// Centred on the origin, 0.8 wide in x and 5 deep in z, so it cuts the straight line
			// from x = -3 to x = 3.
			var wall = new Bounds(Vector3.zero, new Vector3(0.8f, 2f, 5f));
			Graph(wall);
			var traveller = Traveller(new Vector3(-3f, 0f, 0f), new Vector3(3f, 0f, 0f)).gameObject;
			var target = GameObject.Find("Bowl").transform;
			// Runs 900 frames and checks the position on each one, so passing through the wall on
			// any single frame fails the test.
			for (int frame = 0; frame < 900; frame++)
			{
				Host.Frame();
				Assert.False(wall.Contains(traveller.transform.position), "walked through the wall");
			}

			Assert.True(traveller.GetComponent<AINavAgent>().TargetReached);
			Assert.InRange(Vector3.Distance(traveller.transform.position, target.position), 0f, 0.6f);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void PausedTravellerWaitsForTheGraphsThenGoesOn()
		{
			// The blocked cell at z = 4 lies off the direct route.
			var astar = Graph(new Bounds(new Vector3(0f, 0f, 4f), Vector3.one * 0.5f));
			var ai = Traveller(new Vector3(-3f, 0f, 0f), new Vector3(3f, 0f, 0f));
			Host.Advance(1f);
			// After the pause and resume the traveller stays still for 2 seconds, and moves on
			// only after the Scan below.
			ai.OnPauseMotion();
			ai.OnResumeMotion();
			var stopped = ai.transform.position;
			Host.Advance(2f);
			Assert.Equal(stopped, ai.transform.position);

			astar.Scan();
			Host.Advance(20f);
			Assert.InRange(ai.transform.position.x, 2.4f, 3.6f);
			Assert.Empty(Host.Exceptions);
		}
	}
}
