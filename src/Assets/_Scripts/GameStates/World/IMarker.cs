using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Represents a marker within the world.   A marker component is just a place holder
	/// for telling downstream controllers what they can do with a certain part of their grid
	/// </summary>
	public interface IMarker
	{
		/// <summary>
		/// Markers have a unique ID set by the marker prefab
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Gets the linked transform of the marker, typically either the
		/// root prefab, or a custom child that is set in the marker properties (IE Talrora Marker)
		/// </summary>
		Transform Transform { get; }
	}
}
