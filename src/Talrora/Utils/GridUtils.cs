/*
 * Static queries over an IGrid of Width by Height cells held in its Cells list: bounds and
 * coordinate checks, index and cell lookups, the cells inside or around a rectangle, and a spiral
 * walk of indices around a start cell. Index lookups pass through grid.GetOrientedCellIndex before
 * reading Cells. Coordinates outside the grid are skipped rather than clamped. Every method except
 * SpiralAnchorIndices tolerates a null grid, returning false, -1, null or an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AssetManager;
using Core.Logging;
using Talrora.GameStates.World;
using UnityEngine;

namespace Talrora.Utils
{
    public class GridUtils
    {
        /// <summary>
        /// True when the rectangle lies within [0, Width] by [0, Height]; its edges may touch the
        /// far border, e.g. x 8 with width 2 on a 10-wide grid gives 10 &lt;= 10.
        /// </summary>
        public static bool IsGridSpaceBoundsEncasedByGrid(IGrid grid, Rect bounds)
        {
            if (grid == null)
            {
                return false;
            }

            return bounds.x >= 0 && bounds.y >= 0 && bounds.x + bounds.width <= grid.Width && bounds.y + bounds.height <= grid.Height;
        }

        /// <summary>
        /// Truncates the already non-negative floats by casting and returns the row-major index
        /// without GetOrientedCellIndex, e.g. (2.7, 1.2) on a 5-wide grid gives 2 + 1 * 5 = 7;
        /// returns -1 for a null grid or an outside coordinate.
        /// </summary>
        public static int GetCellIndex(IGrid grid, float x, float y)
        {
            if (grid == null)
            {
                return -1;
            }

            if (!IsCoordInGrid(grid, x, y))
            {
                return -1;
            }

            return (((int)x) + ((int)y) * grid.Width);
        }

        /// <summary>
        /// Collects the cells bordering the rectangle. For each in-grid cell on an edge of the
        /// bounds, it adds the cell beyond that edge; the four corner cells also add their diagonal
        /// neighbour, so a 2x2 bounds yields up to 12 cells. Lookups that return null are skipped,
        /// interior coordinates outside the grid add nothing, and a null grid gives an empty list.
        /// </summary>
        public static List<ICell> GetCellsNeighbouringGridSpaceBounds(IGrid grid, Rect bounds)
        {
            List<ICell> neighbourCells = new List<ICell>();

            for (int y = (int)bounds.yMin; y < (int)bounds.yMax; y++)
            {
                for (int x = (int)bounds.xMin; x < (int)bounds.xMax; x++)
                {
                    if (!GridUtils.IsCoordInGrid(grid, x, y))
                    {
                        continue;
                    }

                    if (x == bounds.xMin)
                    {
                        ICell leftNeighbourCell = GridUtils.GetCellAtCoords(grid, x - 1, y);
                        if (leftNeighbourCell != null)
                        {
                            neighbourCells.Add(leftNeighbourCell);
                        }
                    }

                    if (x == bounds.xMax - 1)
                    {
                        ICell rightNeighbourCell = GridUtils.GetCellAtCoords(grid, x + 1, y);
                        if (rightNeighbourCell != null)
                        {
                            neighbourCells.Add(rightNeighbourCell);
                        }
                    }

                    if (y == bounds.yMin)
                    {
                        ICell topNeighbourCell = GridUtils.GetCellAtCoords(grid, x, y - 1);
                        if (topNeighbourCell != null)
                        {
                            neighbourCells.Add(topNeighbourCell);
                        }
                    }

                    if (y == bounds.yMax - 1)
                    {
                        ICell bottomNeighbourCell = GridUtils.GetCellAtCoords(grid, x, y + 1);
                        if (bottomNeighbourCell != null)
                        {
                            neighbourCells.Add(bottomNeighbourCell);
                        }
                    }

                    if (x == bounds.xMin && y == bounds.yMin)
                    {
                        ICell topLeftNeighbourCell = GridUtils.GetCellAtCoords(grid, x - 1, y - 1);
                        if (topLeftNeighbourCell != null)
                        {
                            neighbourCells.Add(topLeftNeighbourCell);
                        }
                    }

                    if (x == bounds.xMin && y == bounds.yMax - 1)
                    {
                        ICell bottomLeftNeighbourCell = GridUtils.GetCellAtCoords(grid, x - 1, y + 1);
                        if (bottomLeftNeighbourCell != null)
                        {
                            neighbourCells.Add(bottomLeftNeighbourCell);
                        }
                    }

                    if (x == bounds.xMax - 1 && y == bounds.yMin)
                    {
                        ICell topRightNeighbourCell = GridUtils.GetCellAtCoords(grid, x + 1, y - 1);
                        if (topRightNeighbourCell != null)
                        {
                            neighbourCells.Add(topRightNeighbourCell);
                        }
                    }

                    if (x == bounds.xMax - 1 && y == bounds.yMax - 1)
                    {
                        ICell bottomRightNeighbourCell = GridUtils.GetCellAtCoords(grid, x + 1, y + 1);
                        if (bottomRightNeighbourCell != null)
                        {
                            neighbourCells.Add(bottomRightNeighbourCell);
                        }
                    }
                }
            }

            return neighbourCells;
        }

        public static ICell GetCellAtIndex(IGrid grid, int index)
        {
            if (grid == null)
            {
                return null;
            }

            // The index is oriented before the range check, so the bounds test applies to the
            // index actually read from Cells.
            index = grid.GetOrientedCellIndex(index);

            if (!IsIndexInGrid(grid, index))
            {
                return null;
            }

            return grid.Cells[index];
        }

        public static ICell GetCellAtCoords(IGrid grid, int x, int y)
        {
            if (grid == null)
            {
                return null;
            }

            // MathUtils.IndexFromCoords builds the index from x, y and Width; the coordinates are
            // not range-checked here, only the resulting oriented index.
            return GetCellAtIndex(grid, MathUtils.IndexFromCoords(x, y, grid.Width));
        }

        /// <summary>
        /// Walks column by column (x outer, y inner) with float counters starting at the bounds'
        /// minimum, so cells come out in column-major order; out-of-grid coordinates are skipped,
        /// and a null grid returns null rather than an empty list.
        /// </summary>
        public static List<ICell> GetCellsInGridSpaceBounds(IGrid grid, Rect bounds)
        {
            if (grid == null)
            {
                return null;
            }

            List<ICell> cells = new List<ICell>();
            int index = -1;
            for (float x = bounds.xMin; x < bounds.xMax; x++)
            {
                for (float y = bounds.yMin; y < bounds.yMax; y++)
                {
                    if (!IsCoordInGrid(grid, x, y))
                    {
                        continue;
                    }

                    index = MathUtils.IndexFromCoords((int)x, (int)y, grid.Width);
                    index = grid.GetOrientedCellIndex(index);

                    cells.Add(grid.Cells[index]);
                }
            }

            return cells;
        }

        /// <summary>
        /// Half-open test on the raw floats: on a 5-wide grid, x 4.9 passes and later truncates to
        /// column 4, while -0.5 fails.
        /// </summary>
        public static bool IsCoordInGrid(IGrid grid, float x, float y)
        {
            if (grid == null)
            {
                return false;
            }

            return (x >= 0 && y >= 0 && x < grid.Width && y < grid.Height);
        }

        public static bool IsIndexInGrid(IGrid grid, int index)
        {
            if (grid == null)
            {
                return false;
            }

            return (index >= 0 && index < grid.Cells.Count);
        }

        /// <summary>
        /// Lazily yields the start index if it lies in the grid, then spirals outward: +x 1, +z 1,
        /// -x 2, -z 2, +x 3, +z 3 and so on, yielding only in-grid steps. From (1,1) the first
        /// coordinates are (1,1), (2,1), (2,2), (1,2), (0,2), (0,1), (0,0). grid must not be null,
        /// because Width is read directly.
        /// </summary>
        public static IEnumerable<int> SpiralAnchorIndices(IGrid grid, int startingIndex)
        {
            int x = startingIndex % grid.Width;
            int z = startingIndex / grid.Width;

            if (IsCoordInGrid(grid, x, z))
            {
                yield return MathUtils.IndexFromCoords(x, z, grid.Width);
            }

            int currentStepSize = 1;
            bool stillValid = true;

            while (stillValid)
            {
                // Reset at the start of each round and set again by any yielded step, so a round
                // that lies entirely outside the grid ends the walk.
                stillValid = false;

                for (int i = 0; i < currentStepSize; i++)
                {
                    if (IsCoordInGrid(grid, ++x, z))
                    {
                        stillValid = true;
                        yield return MathUtils.IndexFromCoords(x, z, grid.Width);
                    }
                }

                for (int i = 0; i < currentStepSize; i++)
                {
                    if (IsCoordInGrid(grid, x, ++z))
                    {
                        stillValid = true;
                        yield return MathUtils.IndexFromCoords(x, z, grid.Width);
                    }
                }

                currentStepSize++;

                for (int i = 0; i < currentStepSize; i++)
                {
                    if (IsCoordInGrid(grid, --x, z))
                    {
                        stillValid = true;
                        yield return MathUtils.IndexFromCoords(x, z, grid.Width);
                    }
                }

                for (int i = 0; i < currentStepSize; i++)
                {
                    if (IsCoordInGrid(grid, x, --z))
                    {
                        stillValid = true;
                        yield return MathUtils.IndexFromCoords(x, z, grid.Width);
                    }
                }

                currentStepSize++;
            }
        }
    }
}
