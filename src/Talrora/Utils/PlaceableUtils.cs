/*
 * Defines four orientations numbered clockwise from NORTH = 0, with NORTH as the default.
 */
using Core;
using Core.AssetManager;
using Core.Logging;
using UnityEngine;
using Placeable = Talrora.GameStates.World.Placeable;

namespace Talrora.Utils
{
    public class PlaceableUtils
    {
        public const Orientation DEFAULT_ORIENTATION = Orientation.NORTH;

        public enum Orientation
        {
            NORTH = 0,
            EAST = 1,
            SOUTH = 2,
            WEST = 3
        }
    }
}
