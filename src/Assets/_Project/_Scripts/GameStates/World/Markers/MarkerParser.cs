/*
 * Resolves a colon-separated path to an IMarker by descending from a world or grid through
 * placeables and their child grids. Each parser splits the path once and shares a single index
 * across recursive ParseNext overloads. Each overload advances that index and hands the next
 * container to the matching overload. The last part is looked up with GetMarker on whatever
 * container is reached. A missing placeable or child grid makes the whole result null.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// Helper class that can be used to locate markers at any depth in a world.  Example path string:
    /// gridId:placeableId:markerId
    /// </summary>
    public class MarkerParser
    {
        private readonly string[] parts;
        private int partIdx;

        public MarkerParser(string markerPath)
        {
            parts = markerPath.Split(':');
            // Starts at -1 so that the first ParseNext increment lands on part 0.
            partIdx = -1;
        }

        private String CurrentPart
        {
            get { return parts[partIdx]; }
        }

        private bool ArePartsRemaining
        {
            // True while parts follow the current one. For "a:b:c" it is true at indices 0 and 1
            // and false at index 2.
            get { return partIdx < parts.Length - 1; }
        }

        public static IMarker Parse(World containingWorld, String markerPath)
        {
            return new MarkerParser(markerPath).ParseNext(containingWorld);
        }

        public static IMarker Parse(IGrid containingGrid, String markerPath)
        {
            return new MarkerParser(markerPath).ParseNext(containingGrid);
        }

        private static IPlaceable GetPlaceableById(World containingWorld, string id)
        {
            return
                containingWorld.Sectors.SelectMany(sector => sector.Grids)
                    .SelectMany(grid => grid.Placeables)
                    .FirstOrDefault(placeable => placeable.Id == id);
        }

        private static IPlaceable GetPlaceableById(IGrid containingGrid, string id)
        {
            return
                containingGrid.Placeables
                    .FirstOrDefault(placeable => placeable.Id == id);
        }

        private static Character GetCharacterById(World containingWorld, string id)
        {
            return
                containingWorld.CharacterContainer.OfType<Character>()
                    .FirstOrDefault(character => character.CharacterModel.CharacterId == id);
        }

        /// <summary>
        /// A single-part path searches every sector and returns the first non-null marker. With
        /// more parts, the first part names a placeable in any grid of any sector.
        /// </summary>
        private IMarker ParseNext(World containingWorld)
        {
            partIdx++;
            var pathPart = CurrentPart;

            if (ArePartsRemaining)
            {
                return ParseNext(GetPlaceableById(containingWorld, pathPart));
            }
            else
            {
                return
                    containingWorld.Sectors
                        .Select(sector => sector.GetMarker(pathPart))
                        .FirstOrDefault(marker => marker != null);
            }
        }

        private IMarker ParseNext(IGrid containingGrid)
        {
            if (containingGrid == null)
                return null;

            partIdx++;

            if (ArePartsRemaining)
            {
                return ParseNext(GetPlaceableById(containingGrid, CurrentPart));
            }
            else
            {
                return containingGrid.GetMarker(CurrentPart);
            }
        }

        /// <summary>
        /// Trace for "p:x:m" from a world: p selects the placeable, this overload moves the index
        /// to x while parts remain and passes p's ChildGrid on without reading x, and the grid
        /// overload then moves to m and returns that grid's marker m.
        /// </summary>
        private IMarker ParseNext(IPlaceable containingPlaceable)
        {
            if (containingPlaceable == null)
                return null;

            partIdx++;

            if (ArePartsRemaining)
            {
                return ParseNext(containingPlaceable.ChildGrid);
            }
            else
            {
                return containingPlaceable.GetMarker(CurrentPart);
            }
        }
    }
}
