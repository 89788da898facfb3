/*
 * Builds an A* GridGraph over a Grid at twice the cell resolution, registers it with AstarPath,
 * and re-applies every placeable's footprint after each scan. UpdateGridGraphWalkability queues a
 * work item that runs in these steps: set node walkability from cell flags and region unlock
 * state, force the border of the changed area walkable, recalculate connections, flood fill, and
 * set penalties for occupied cells. Init must succeed first; until then the public update methods
 * return early. Dispose unhooks the scan event and removes the graph.
 */
using System;
using System.Collections.Generic;
using Core;
using Pathfinding;
using Pathfinding.Util;
using UnityEngine;
using Talrora.Managers;
using Talrora.Utils;

namespace Talrora.GameStates.World
{
    public class GridGraphController
    {
        private Grid grid;
        private GridGraph gridGraph;
        private int gridGraphIndex;
        private bool initialized;
        

        public GridGraphController()
        {

        }

        public void Init(Grid grid)
        {
            this.grid = grid;

            if(grid == null)
            {
                return;
            }
            gridGraph = new GridGraph();
            // Nodes are half a unit wide. Width is Grid.Width*2+1; for example, a 10×8 grid gives
            // a 21×17 node graph.
            gridGraph.nodeSize = 0.5f;
            gridGraph.erodeIterations = 0;
            gridGraph.width = grid.Width * 2 + 1;
            gridGraph.depth = grid.Height * 2 + 1;
            gridGraph.cutCorners = false;
            gridGraph.uniformEdgeCosts = false;
            // Physics checks are off, so walkability is set only by the updates in this class.
            gridGraph.collision.heightCheck = false;
            gridGraph.collision.collisionCheck = false;
            Vector3 center = grid.AABBBounds.center;
            center.y -= 0.1f;
            gridGraph.center = center;
            // Derives the graph's world size from width, depth and nodeSize.
            gridGraph.UpdateSizeFromWidthDepth();

            AstarPath.active.astarData.AddGraph(gridGraph);
            gridGraphIndex = AstarPath.active.astarData.GetGraphIndex(gridGraph);

            // The event is static and holds this controller until Dispose removes the handler.
            AstarPath.OnLatePostScan += OnGraphScanComplete;

            initialized = true;
        }

        public void Dispose()
        {
            // Does nothing after Init(null) or if Init was never called.
            if(initialized == false)
            {
                return;
            }
            AstarPath.OnLatePostScan -= OnGraphScanComplete;
            AstarPath.active.astarData.RemoveGraph(gridGraph);
        }

        private void OnGraphScanComplete(AstarPath astarPath)
        {
            // A scan rebuilds the nodes, so each placeable's footprint has to be applied again.
            foreach(Placeable placeable in PlaceableManager.GetPlaceables().Values)
            {
                UpdateGridGraphWalkability(placeable.CellBounds, placeable.MeshBounds);
            }
        }

        public void UpdateGridGraphWalkability(Rect gridSpaceBounds, Bounds worldSpaceBounds)
        {
            if(initialized == false)
            {
                return;
            }

            // Cells are gathered now. The second delegate runs later, when AstarPath processes
            // work items, and returning true marks the item as finished in a single call.
            List<ICell> cellsToUpdate = GridUtils.GetCellsInGridSpaceBounds(grid, gridSpaceBounds);

            AstarPath.active.AddWorkItem(new AstarPath.AstarWorkItem(() =>
            {
                
            }, (bool force) => {
                UpdateWalkability(cellsToUpdate, gridSpaceBounds, worldSpaceBounds);
                return true;
            }));

        }

        bool UpdateWalkability(List<ICell> cellsToUpdate, Rect gridSpaceBounds, Bounds updateBounds)
        {
            // Pooled lists must be returned through ListPool.Release at the end of the method.
            List<Cell> untraversableCells = ListPool<Cell>.Claim();
            List<Cell> flaggedUntraversableCells = ListPool<Cell>.Claim();
            List<GraphNode> affectedNodes = ListPool<GraphNode>.Claim();

            
            for(int i = 0; i < cellsToUpdate.Count; i++)
            {
                Cell cell = cellsToUpdate[i] as Cell;
                // A cell is walkable only if it has the WALKABLE flag and lies in an unlocked
                // region; every other cell is made unwalkable. Only nodes whose state actually
                // changed are collected.
                if(grid.DoesCellHaveFlag(cell, Cell.CellFlags.WALKABLE) && RegionManager.IsCellInUnlockedRegion(cell))
                {
                    List<GraphNode> nodesForCell = SetCellWalkability(cell, true);

                    if(nodesForCell != null)
                    {
                        affectedNodes.AddRange(nodesForCell);
                    }
                }
                else
                {
                    List<GraphNode> nodesForCell = SetCellWalkability(cell, false);

                    if(nodesForCell != null)
                    {
                        affectedNodes.AddRange(nodesForCell);
                    }
                }
            }

            // Sorting by index puts duplicate nodes next to each other. The backward pass then
            // removes them, so [3,5,5,8] becomes [3,5,8].
            affectedNodes.Sort(SortNodesOnIndex);
            for(int i = affectedNodes.Count - 1; i > 0; i--)
            {
                if(affectedNodes[i] == affectedNodes[i - 1])
                {
                    affectedNodes.RemoveAt(i);
                }
            }

            // Size of the updated rect in nodes; for example, a 3×2 cell rect gives 7×5.
            // Fractional widths are truncated first.
            int width = ((int)gridSpaceBounds.width * 2) + 1;
            int height = ((int)gridSpaceBounds.height * 2) + 1;
            // Lowest column and row among the changed nodes. With a graph width of 21, index 47
            // gives x = 47 % 21 = 5 and z = 47 / 21 = 2.
            int minX = int.MaxValue;
            int minZ = int.MaxValue;
            for (int i = 0; i < affectedNodes.Count; i++)
            {
                GridNode boundsNode = affectedNodes[i] as GridNode;
                minX = Mathf.Min(minX, boundsNode.NodeInGridIndex % gridGraph.Width);
                minZ = Mathf.Min(minZ, boundsNode.NodeInGridIndex / gridGraph.Width);
            }
            {
                Vector2 coords;
                for (int i = 0; i < affectedNodes.Count; i++)
                {
                    GridNode borderNode = affectedNodes[i] as GridNode;
                    coords = new Vector2(borderNode.NodeInGridIndex % gridGraph.Width - minX, borderNode.NodeInGridIndex / gridGraph.Width - minZ);

                    // Changed nodes on the outline of the width×height box, measured from the
                    // lowest changed node rather than from the rect's own corner, are set walkable
                    // again. With a width of 7, that means relative x of 0 or 6.
                    if (coords.y == 0 || coords.y == height - 1)
                    {
                        affectedNodes[i].Walkable = true;
                    }
                    else if (coords.x == 0 || coords.x == width - 1)
                    {
                        affectedNodes[i].Walkable = true;
                    }
                }
            }

            for(int i = 0; i < affectedNodes.Count; i++)
            {
                GridNode node = affectedNodes[i] as GridNode;
                int x = node.NodeInGridIndex % gridGraph.Width;
                int z = node.NodeInGridIndex / gridGraph.Width;
                // Recalculates links only for changed nodes, so their connections reflect the new
                // walkability.
                gridGraph.CalculateConnections(x, z, node);
            }

            GraphUpdateObject guo = new GraphUpdateObject(updateBounds);
            guo.updatePhysics = false;
            guo.requiresFloodFill = true;
            // The flood fill recomputes connected areas so that path queries see regions split or
            // joined by this update.
            AstarPath.active.UpdateGraphs(guo);

            UpdateNodeWalkabilityPenalties(cellsToUpdate);

            ListPool<Cell>.Release(untraversableCells);
            ListPool<Cell>.Release(flaggedUntraversableCells);
            ListPool<GraphNode>.Release(affectedNodes);

            return true;
        }

        public void UpdateNodeWalkabilityPenalties(List<ICell> modifiedCells = null)
        {
            // Null means every cell of the grid.
            bool allCells = modifiedCells == null;

            if (allCells)
            {
                modifiedCells = grid.Cells;
            }

            Cell cell;
            uint penalty;
            for (int i = 0; i < modifiedCells.Count; i++)
            {
                cell = modifiedCells[i] as Cell;

                // Cells holding a placeable get a penalty of 500, so paths prefer free cells but
                // can still cross occupied walkable ones.
                penalty = (uint)(cell.HasPlaceable() ? 500 : 0);

                SetWalkPenaltyForCell(cell, penalty);
            }
        }

        private void SetWalkPenaltyForCell(Cell cell, uint penalty)
        {
            if(cell == null)
            {
                return;
            }

            GraphUpdateObject guo = new GraphUpdateObject(cell.GridGraphBounds);
            List<GraphNode> nodesForCell = GetNodesForCell(cell);
            for(int i = 0; i < nodesForCell.Count; i++)
            {
                // Each node is registered with the update object before its penalty is set
                // directly.
                guo.WillUpdateNode(nodesForCell[i]);
                nodesForCell[i].Penalty = penalty;
            }
            guo.updatePhysics = false;
            guo.requiresFloodFill = false;
            guo.resetPenaltyOnPhysics = false;
            guo.addPenalty = (int)penalty;

            AstarPath.active.UpdateGraphs(guo);
        }

        private List<GraphNode> GetNodesForCell(Cell cell)
        {
            return gridGraph.GetNodesInArea(cell.GridGraphBounds);
        }

        private int SortNodesOnIndex(GraphNode a, GraphNode b)
        {
            // Orders nodes by NodeInGridIndex, which equals z*graphWidth + x.
            if((a as GridNode).NodeInGridIndex < (b as GridNode).NodeInGridIndex)
            {
                return -1;
            }
            else
            {
                return (a as GridNode).NodeInGridIndex > (b as GridNode).NodeInGridIndex ? 1 : 0;
            }
        }

        private List<GraphNode> SetCellWalkability(Cell cell, bool walkable)
        {
            if(cell == null)
            {
                return null;
            }

            List<GraphNode> nodesForCell = GetNodesForCell(cell);
            if(nodesForCell == null)
            {
                return null;
            }

            // Iterates backward so that RemoveAt does not shift entries still to be visited.
            // Unchanged nodes are removed, null entries are kept, and only real changes reach the
            // caller.
            for (int i = nodesForCell.Count - 1; i >= 0; i--)
            {
                if(nodesForCell[i] == null)
                {
                    continue;
                }

                if (nodesForCell[i].Walkable != walkable)
                {
                    nodesForCell[i].Walkable = walkable;
                }
                else
                {
                    nodesForCell.RemoveAt(i);
                }
            }

            return nodesForCell;
        }

        public bool GetNearestNodePositionFromWorldPosition(Vector3 worldPos, out Vector3 nodePos)
        {
            nodePos = Vector3.zero;
            // Searches all graphs registered with AstarPath, not just this one. clampedPosition is
            // the point on the found node closest to worldPos.
            NNInfo nnInfo = AstarPath.active.GetNearest(worldPos, NNConstraint.Default);
            if(nnInfo.node == null)
            {
                return false;
            }

            nodePos = nnInfo.clampedPosition;

            return true;
        }

        public bool Initialized
        {
            get
            {
                return initialized;
            }
        }

        public int GridGraphIndex
        {
            get
            {
                return gridGraphIndex;
            }
        }
    }
}
