using System.Collections.Generic;
using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Represents a grid component, that provides controls and helper functions for the 
	/// grid
	/// </summary>
	public interface IGrid : IMarkerLookup
	{
		/// <summary>
		/// Gets the unique Id of this grid
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Gets the width of the grid, in cells
		/// </summary>
		int Width { get; }

		/// <summary>
		/// Gets the height of the grid, in cells
		/// </summary>
		int Height { get; }

		/// <summary>
		/// Gets the collection of cells that make up this grid
		/// </summary>
		List<ICell> Cells { get; }

		/// <summary>
		/// Gets the placeables that this grid owns
		/// </summary>
		List<IPlaceable> Placeables { get; }

		/// <summary>
		/// Gets the first cell available for a placeable to be placed
		/// </summary>
		/// <param name="placeable">The placeable to check</param>
		/// <returns>The index of the first available cell</returns>
		int GetFirstAvailableAnchorCellIndex(IPlaceable placeable);

		/// <summary>
		/// Gets the closest available anchor index, factoring in orientation, for the specified
		/// placeable, and starting index.  If none found, will return default -1
		/// </summary>
		/// <returns>The closest available anchor index for the <param name="placeable"/>, using the starting index, otherwise -1</returns>
		int GetClosestAvailableAnchorCellIndex(IPlaceable placeable, int startingIndex, PlaceableValidityFlags validityFlags = PlaceableValidityFlags.Default);

		/// <summary>
		/// Gets a collection of placeables within the grid space bounds
		/// </summary>
		/// <param name="bounds">The bounds to check</param>
		/// <returns>Collection of placeables that have colliders with the bounds</returns>
		List<IPlaceable> GetPlaceablesInGridSpaceBounds(Rect bounds);

		/// <summary>
		/// Gets a collection of placeables within the world space bounds
		/// </summary>
		/// <param name="bounds">The bounds to check</param>
		/// <returns>Collection of placeables that have colliders with the bounds</returns>
		List<IPlaceable> GetPlaceablesInWorldSpacesBounds(Rect bounds);

		/// <summary>
		/// Determines if we can place the specified placeable given the current grid layout.
		/// </summary>
		bool CanPlaceableBePlaced(int cellX, int cellY, IPlaceable placeable);

		/// <summary>
		/// Snaps the placeable to its position in the grid, and nothing else
		/// </summary>
		/// <param name="placeable">The placeable to be positioned</param>
		void SnapPlaceableToAnchorCellPosition(IPlaceable placeable);

		/// <summary>
		/// Positions the placeable onto the first available cell of the grid,
		/// that being its anchor cell position while taking into account its
		/// size dimensions
		/// </summary>
		/// <param name="x">The grid cell X position</param>
		/// <param name="y">The grid cell Y position</param>
		/// <param name="placeable">The placeable to be placed</param>
		/// <returns>Whether the placement succeeded</returns>
		bool PositionPlaceableOnCell(int x, int y, IPlaceable placeable);

		/// <summary>
		/// Determines whether the grid space bounds exceeds the size of the grid cell,
		/// factoring in rotation of the grid
		/// </summary>
		/// <param name="bounds">The bounds to check in grid space</param>
		/// <param name="placeableToIgnore">The placeable in bounds that we should ignore</param>
		/// <returns>True when there is a placeable within the bounds</returns>
		bool IsGridSpaceBoundsOccupied(Rect bounds, IPlaceable placeableToIgnore = null);

		/// <summary>
		/// Determines whether the the world space bounds exceeds the size of the grid cell,
		/// factoring in rotation of the grid
		/// </summary>
		/// <param name="bounds">The bounds to check in world space</param>
		/// <param name="placeableToIgnore">The placeable in bounds that we should ignore</param>
		/// <returns>True when there is a placeable within the bounds</returns>
		bool IsWorldSpaceBoundsOccupied(Rect bounds, IPlaceable placeableToIgnore = null);

		/// <summary>
		/// Determines whether the placeable is within the child grid space bounds, where the bounds
		/// are the serialized cell x, and cell y values.   This can be used to determine whether
		/// a placeable in a source grid should be in the child grid space region (IE if the source grid
		/// has been expanded due to a NEW quest completion)
		/// </summary>
		/// <param name="bounds">The serialized cell bounds</param>
		/// <returns>True when the placeable bounds is within the child grids cell ranges</returns>
		bool IsPlaceableInGridSpaceBounds(IPlaceable placeable, Rect bounds);

		/// <summary>
		/// Determines whether the placeable is within the child grid world bounds
		/// </summary>
		/// <param name="bounds">The serialized world bounds</param>
		/// <returns>True when placeable bounds is within the child world bounds</returns>
		bool IsPlaceableInWorldSpaceBounds(IPlaceable placeable, Rect bounds);
		
		/// <summary>
		/// Determines whether the placeable can be placed in the auto-child grid space, in order
		/// to support anchor indexes for decoration, manufacturing, and miscellaneous buildings.
		/// </summary>
		/// <param name="startX">Starting Precise Grid X Location</param>
		/// <param name="startY">Starting Precise Grid Y Location</param>
		/// <param name="placeable">The placeable in bounds to check for type compatibility</param>
		/// <returns>True when the grid type is either the same, OR the placeable type is Unknown</returns>
		bool IsPlaceableTypeCompatible(int startX, int startY, IPlaceable placeable);

		/// <summary>
		/// Determines whether the placeable can be placed in the auto-child grid space, in order
		/// to support anchor indexes for decoration, manufacturing, and miscellaneous buildings.
		/// </summary>
		/// <param name="placeable">The placeable in bounds to check for type compatibility</param>
		/// <returns>True when the grid type is either the same, OR the placeable type is Unknown</returns>
		bool IsPlaceableTypeCompatible(IPlaceable placeable);

		/// <summary>
		/// Gets the oriented cell index based upon the grid size
		/// </summary>
		/// <param name="index">The starting cell index</param>
		/// <returns>The oriented cell index</returns>
		int GetOrientedCellIndex(int index);

		/// <summary>
		/// Gets the cell at a world position
		/// </summary>
		/// <param name="position">The position relative to the extents of the grid parent inside it</param>
		/// <returns>The ICell that correlates to this position</returns>
		ICell GetCellAtWorldPosition(Vector3 position);

		/// <summary>
		/// Gets the cell coordinates at a world position.
		/// </summary>
		/// <param name="position">The position relative to the width and height of the grid</param>
		/// <returns>The coordinates x,y that correspond to this position</returns>
		Vector2 GetCellCoordsAtWorldPosition(Vector3 position);

		/// <summary>
		/// Gets the cell index at a world position.
		/// </summary>
		/// <param name="position">The position relative to the width and height of the grid</param>
		/// <returns>The linear cell index that corresponds to this position</returns>
		int GetCellIndexAtWorldPosition(Vector3 position);
		
		/// <summary>
		/// Gets the world space bounds of this grid
		/// </summary>
		/// <returns>The world space bounds for this grid</returns>
		Rect GetWorldSpaceBounds();

		/// <summary>
		/// Gets the expanded world space bounds of this grid
		/// </summary>
		/// <returns>The expanded world space bounds for this grid</returns>
		Rect GetExpandedWorldSpaceBounds();

		/// <summary>
		/// Gets the top left cell of this grid
		/// </summary>
		/// <returns>The top left cell of the grid</returns>
		ICell GetTopLeftCell();

		/// <summary>
		/// Allows swapping the width and height in cases of rotation transformation
		/// </summary>
		void SwapDimensions();
	}
}
