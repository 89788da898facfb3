/*
 * Grid helpers for cells: a flag test, a rectangle built from a cell's index in its grid, and two
 * comparers that sort cells by walkability or by distance from a point.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Talrora.GameStates.World;

namespace Talrora.Utils
{
    public static class CellUtils
    {

        public static Rect GetGridSpaceBounds(ICell cell)
        {
            // The index is row-major: with width 10, index 23 gives x 3 and y 2, so the unit
            // rectangle sits at (3, 2).
            int x = cell.Index % cell.ParentGrid.Width;
            int y = cell.Index / cell.ParentGrid.Width;

            return new Rect(x, y, 1, 1);
        }

        public static bool IsFlagSet(ICell cell, Cell.CellFlags flag)
        {
            return (cell.Flags & flag) != 0;
        }

        public static int WalkabilitySorter(ICell a, ICell b)
        {
            // Walkable cells sort before non-walkable ones, and two cells with the same
            // walkability compare equal.
            Cell.CellFlags compareFlags = Cell.CellFlags.WALKABLE;

            bool aMatches = IsFlagSet(a, compareFlags);
            bool bMatches = IsFlagSet(b, compareFlags);

            if (aMatches && !bMatches)
            {
                return -1;
            }
            else if ((aMatches && bMatches) || (!aMatches && !bMatches))
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public class DistanceComparer : Comparer<Cell>
        {
            private Vector3 origin;

            public DistanceComparer(Vector3 origin)
            {
                this.origin = origin;
            }

            public override int Compare(Cell x, Cell y)
            {
                float dist1 = Vector3.Distance(x.Position, this.origin);
                float dist2 = Vector3.Distance(y.Position, this.origin);

                // Nearer cells sort first; nearly equal distances count as equal only when the
                // first distance is not strictly smaller.
                return (dist1 < dist2) ? -1 : (Mathf.Approximately(dist1, dist2)) ? 0 : 1;
            }
        }
    }
}
