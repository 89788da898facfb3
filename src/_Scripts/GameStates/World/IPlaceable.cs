using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Extends IMarkerLookup, so a placeable resolves its own markers by id, as IGrid does.
	/// CellWidth and CellHeight are unrotated sizes: a 2 by 3 placeable turned a quarter turn
	/// covers 3 by 2 cells.
	/// </summary>
	public interface IPlaceable : IMarkerLookup
	{
		/// <summary>
		/// Gets the unique ID of this placeable, used for persistent world data while
		/// exiting and re-entering the world
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Read-only like Id, unlike ICell.CellTypeId, which has a setter.
		/// </summary>
		string PlaceableTypeId { get; }

		/// <summary>
		/// Counts how many cells wide this placeable takes up, when not rotated
		/// (IE the width)
		/// </summary>
		int CellWidth { get; }

		/// <summary>
		/// Counts how many cells high this placeable takes up, when not rotated
		/// (IE the height)
		/// </summary>
		int CellHeight { get; }

		/// <summary>
		/// Returns the anchor index within the grid for this placeable, using the upper left
		/// corner when rotated.   This is NOT the UPPER LEFT CORNER of the grid, but rather the
		/// upper left corner of the placeable.  Typically this will not be the first cell of the grid
		/// because it is always centered toward the camera, which depending upon direction of the placeable
		/// (IE EAST, WEST, NORTH or SOUTH) the upper-left corner of the structure will differ.
		/// 
		/// Gets referenced when the grid is recalculated during a rotation change or through GetOrientedCellIndex()
		/// </summary>
		int AnchorCellIndex { get; set; }

		/// <summary>
		/// Gets a reference to the grid that it is occupying, if any.   If none, this can be null
		/// </summary>
		IGrid ChildGrid { get; }

		/// <summary>
		/// Gets or sets the orientation of this placeable
		/// </summary>
		Utils.PlaceableUtils.Orientation Orientation { get; set; }

		/// <summary>
		/// Gets the grid cell bounds of this placeable, when not rotated (IE its natural size)
		/// </summary>
		Rect CellBounds { get; }

		/// <summary>
		/// Gets the world bounds of this placeable.   Use this to determine if the placeable is occupying a space with other
		/// placeables
		/// </summary>
		Rect WorldBounds { get; }

		/// <summary>
		/// Gets the expanded world bounds space for this placeable (what determines whether its in a valid position within the
		/// region).
		/// Use this to determine if the placeable is within the region, and NOT as a determination of whether its occupying a
		/// space with other placeables
		/// </summary>
		Rect ExpandedWorldBounds { get; }

		/// <summary>
		/// Clamps against the parent grid rather than ChildGrid; callers should check the returned
		/// bool.
		/// </summary>
		bool ClampToParentGrid();
	}
}
