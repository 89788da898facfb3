/*
 * Keeps live `Grid` objects in a static map keyed by their Id. Adding a grid whose id is already
 * present keeps the existing one. Removing a grid takes it out of the map without disposing it.
 * `Dispose` disposes every remaining grid and then empties the map.
 */
using System.Collections.Generic;
using gs;
using gs.log;
using Talrora.GameStates.World;
     
namespace Talrora.Managers
{
    public static class GridManager
    {
        private static Dictionary<string, Grid> gridMap = new Dictionary<string, Grid>();

        public static void LoadDefs()
        {
            // Nothing to do here
        }

        public static void LoadModels()
        {
            // Nothing to do here
        }

        public static void Dispose()
        {
            foreach (KeyValuePair<string, Grid> pair in gridMap)
            {
                pair.Value.Dispose();
            }
            gridMap.Clear();
        }

        /// <summary>
        /// A duplicate id is ignored and the first grid stays registered; a null Id makes
        /// `ContainsKey` throw.
        /// </summary>
        public static void AddGrid(Grid grid)
        {
            if (!gridMap.ContainsKey(grid.Id))
            {
                gridMap.Add(grid.Id, grid);
            }
        }

        /// <summary>
        /// The grid is not disposed here; the caller still owns it.
        /// </summary>
        public static void RemoveGrid(string id)
        {
            if (gridMap.ContainsKey(id))
            {
                gridMap.Remove(id);
            }
        }

        /// <summary>
        /// Returns null for an id that is not registered.
        /// </summary>
        public static Grid GetGrid(string id)
        {
            Grid outGrid;
            if (gridMap.TryGetValue(id, out outGrid))
            {
                return outGrid;
            }

            return null;
        }
    }
}
