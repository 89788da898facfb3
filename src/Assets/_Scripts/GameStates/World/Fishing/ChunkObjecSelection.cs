namespace Talrora.GameStates.World.Fishing
{
	/// <summary>
	/// None is the first member, so an unset or fresh selection field reads as None.
	/// </summary>
	public enum ChunkObjectSelection
	{
		/// <summary>
		/// The default state, the controller is not interested in the object
		/// </summary>
		None,
		
		/// <summary>
		/// Occurs when the object is in a valid state, and can be tapped      
		/// </summary>
		Valid,
		
		/// <summary>
		/// Occurs when the object is not valid for some reason (IE not 
		/// correct species)        
		/// </summary>
		Invalid
	}
}
