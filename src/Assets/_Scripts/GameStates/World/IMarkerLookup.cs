namespace Talrora.GameStates.World
{
	/// <summary>
	/// Represents a class with new style lookup markers, for controlling and knowing
	/// other parts of the grid in a decoupled way.
	/// </summary>
	public interface IMarkerLookup
	{
		/// <summary>
		/// Gets a reference to a marker by its unique ID.  If not found, returns null
		/// </summary>
		/// <param name="id">The Id to search for</param>
		/// <returns>The marker otherwise null</returns>
		IMarker GetMarker(string id);
	}
}
