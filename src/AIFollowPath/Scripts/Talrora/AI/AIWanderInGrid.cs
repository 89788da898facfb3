/*
 * Keeps an agent wandering. On init, and each time a destination is reached, it picks a random
 * walkable cell of its grid and starts pathing there.
 */
using System.Linq;
using Pathfinding;
using UnityEngine;
using Talrora.GameStates.World;
using Grid = Talrora.GameStates.World.Grid;
namespace Talrora.AI
{
	[RequireComponent(typeof(AINavAgent))]
	public class AIWanderInGrid : AIBasePathing
	{
		public override void Init(Grid grid)
		{
			base.Init(grid);

			SetRandomDestination();
			navAgent.StartPathing();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override void OnTargetReached()
		{
			SetRandomDestination();
			navAgent.StartPathing();
		}

		protected override void OnNoPathAvailable()
		{
			// Only a new destination is chosen here; StartPathing is not called.
			SetRandomDestination();
		}

		private void SetRandomDestination()
		{
			Cell cell;
			int iters = 50;

			for (int i = 1; i <= iters; ++i)
			{
				if (GetRandomWalkableCellOnGrid(out cell))
				{
					navAgent.TargetPosition = cell.Position;
					return;
				}
			}
		}

		private bool GetRandomWalkableCellOnGrid(out Cell cell)
		{
			// Shuffles every walkable cell by a random key and takes the first, so this returns
			// false only when the grid has no walkable cell.
			cell = parentGrid.GetCellsWithFlag(Cell.CellFlags.WALKABLE)
				.OrderBy<ICell, float>(_ => Random.value)
				.Cast<Cell>()
				.FirstOrDefault();

			return !(cell == null);
		}
	}
}
