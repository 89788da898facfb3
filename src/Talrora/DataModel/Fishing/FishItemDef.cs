/*
 * Loads a fish item's mesh id, feeding value, wildcard flag and spawn curve id on top of the base
 * item data. It caches them at construction for the read-only properties.
 */
namespace Talrora.DataModel.Fishing
{
	/// <summary>
	/// A fish (config "fish.&lt;id&gt;"): mesh, feeding value, spawn curve; a wildcard fish counts for any bonus requirement.
	/// </summary>
	public class FishItemDef : ItemDef
	{
		public const string CONFIG_PATH = "fish";
		public const string MESH_ID_KEY = "meshid";
		public const string FEEDING_VALUE_KEY = "feedingvalue";
		public const string WILDCARD_KEY = "wildcard";
		public const string SPAWN_CURVE_ID_KEY = "spawncurveid";

		private string cachedMeshId;
		private int cachedFeedingValue;
		private bool cachedWildcard;
		private string cachedSpawnCurveId;

		public FishItemDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			// The base item data is cached first, then the fish keys are read.
			base.CacheGSData();
			TryGetConfigProperty(MESH_ID_KEY, out cachedMeshId, true);
			// A missing feeding value counts as 1 and a missing wildcard flag as false, so an
			// entry with neither is a normal fish worth 1.
			cachedFeedingValue = gs.data.Data.Opt<int>(Config, FEEDING_VALUE_KEY, 1);
			cachedWildcard = gs.data.Data.Opt<bool>(Config, WILDCARD_KEY, false);
			TryGetConfigProperty(SPAWN_CURVE_ID_KEY, out cachedSpawnCurveId, true);
		}

		public string MeshId { get { return cachedMeshId; } }
		public int FeedingValue { get { return cachedFeedingValue; } }
		public bool Wildcard { get { return cachedWildcard; } }
		public string SpawnCurveId { get { return cachedSpawnCurveId; } }
	}
}
