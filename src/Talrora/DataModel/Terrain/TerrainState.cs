namespace Talrora.DataModel.Terrain
{
	/// <summary>
	/// State of a terrain tile: None (= Empty) draws the tile's own terrain type; the others draw a special set.
	/// </summary>
	public enum TerrainState
	{
		None = 0,
		Empty = None,
		FullyLocked = 1,
		Unlocked = 2
	}
}
