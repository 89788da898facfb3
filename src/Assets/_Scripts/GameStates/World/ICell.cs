using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Represents a single cell within a grid
	/// </summary>
	public interface ICell
	{
		/// <summary>
		/// Gets the index of this cell within its parent grid
		/// </summary>
		int Index { get; }

		/// <summary>
		/// Type id and prefab id have separate setters; nothing in this interface keeps the two in
		/// step.
		/// </summary>
		string CellTypeId { get; set; }

		string CellTypePrefabId { get; set; }

		/// <summary>
		/// Gets or sets the Id of the placeable occupying this cell
		/// </summary>
		string PlaceableId { get; set; }

		/// <summary>
		/// Flags uses a type nested in Cell, so this interface depends on that class.
		/// </summary>
		Cell.CellFlags Flags { get; set; }

		/// <summary>
		/// Gets or sets the grid that owns this cell
		/// </summary>
		IGrid ParentGrid { get; set; }

		/// <summary>
		/// Gets the world bounds of this cell
		/// </summary>
		Rect GetWorldBounds();
	}
}
