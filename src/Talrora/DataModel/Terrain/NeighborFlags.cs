namespace Talrora.DataModel.Terrain
{
	/// <summary>
	/// The eight neighbours of a tile, as bits in the order TerrainGridModel walks them (East to Southeast).
	/// </summary>
	[System.Flags]
	public enum NeighborFlags
	{
		None = 0,
		East = 1 << 0,
		Northeast = 1 << 1,
		North = 1 << 2,
		Northwest = 1 << 3,
		West = 1 << 4,
		Southwest = 1 << 5,
		South = 1 << 6,
		Southeast = 1 << 7
	}
}
