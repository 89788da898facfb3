using System;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// When placing a building in the world, these flags drive what to check for
	/// </summary>
	[Flags]
	public enum PlaceableValidityFlags
	{
		/// <summary>
		/// [RegionLimits + WorldBounds + BoundsOccupied] are verified
		/// </summary>
		Default = 0x0,

		/// <summary>
		/// IgnoresRegionLimits  (Expanded Bounds + Auto-Expand = No)  (0001)
		/// </summary>
		IgnoreRegion = 0x1,

		/// <summary>
		/// IgnoreWorldBounds (Placeable Bounds Check = No)            (0010)
		/// </summary>
		IgnoreWorldBounds = 0x2,

		/// <summary>
		/// IgnoreBoundsOccupied (Placeable Bounds Intersect = No)     (0100)
		/// </summary>
		IgnoreBoundsOccupied = 0x4,

		/// <summary>
		/// Ignore the placeable when checking for type compativility (1000)
		/// </summary>
		IgnoreTypeCompatibility = 0x8
	}
}
