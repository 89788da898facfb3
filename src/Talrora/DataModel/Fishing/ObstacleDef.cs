namespace Talrora.DataModel.Fishing
{
	/// <summary>
	/// An obstacle (debris) in a fishing chunk; destroyed with the DestroyObstacle tool.
	/// </summary>
	public class ObstacleDef : ChunkObjectDef
	{
		public ObstacleDef(object config = null) : base(config) {}

		public override ChunkObjectDef Clone()
		{
			return new ObstacleDef(gs.data.Data.Clone(Config));
		}
	}
}
