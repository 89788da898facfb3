/*
 * Reads one placeable spawner's config from the placeablespawners.<id> entry and caches it once,
 * at construction. Duration settings arrive as formatted strings and are converted to seconds,
 * chance and count settings are read as integers, and marker ids come from a comma-separated
 * string. Besides the fixed min and max values, TTL, SpawnDelay and RespawnDelay each draw a fresh
 * random value inside their range on every read.
 */
using gs.data;
using Core;

namespace Talrora.DataModel
{
	/// <summary>
	/// Wrapper around Placeable Spawner's contract data from content service
	/// </summary>
	public class PlaceableSpawnerDef : BaseDefinition
	{
		#region Constants
		public const string CONFIG_PATH = "placeablespawners";

		public const string BUILDING_ID_KEY = "buildingid";
		public const string LOOT_TABLE_ID_KEY = "loottableid";
		public const string LOCKBOX_ID_KEY = "lockboxid";
		public const string ITEM_TTL_MIN_KEY = "itemttlmin";
		public const string ITEM_TTL_MAX_KEY = "itemttlmax";
		public const string SPAWN_DELAY_MIN_KEY = "spawndelaymin";
		public const string SPAWN_DELAY_MAX_KEY = "spawndelaymax";
		public const string RESPAWN_DELAY_MIN_KEY = "respawndelaymin";
		public const string RESPAWN_DELAY_MAX_KEY = "respawndelaymax";
		public const string SPAWN_CHANCE_PERCENT_KEY = "spawnchancepercent";
		public const string SPAWN_CHANCE_INCREMENT_KEY = "spawnchanceincrement";
		public const string MAX_ACTIVE_COUNT_KEY = "maxactivecount";
		public const string TOTAL_COUNT_KEY = "totalcount";
		public const string MARKER_IDS_KEY = "markerids";
		#endregion

		#region Cached data
		private string cachedBuildingId;
		private string cachedLootTableId;
		private string cachedLockboxId;
		private int cachedTTLMin;
		private int cachedTTLMax;
		private int cachedSpawnDelayMin;
		private int cachedSpawnDelayMax;
		private int cachedRespawnDelayMin;
		private int cachedRespawnDelayMax;
		private int cachedSpawnChancePercent;
		private int cachedSpawnChanceIncrement;
		private int cachedMaxActiveCount;
		private int cachedTotalCount;
		private string[] cachedMarkerIds;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id">Id of Placeable Spawner</param>
		public PlaceableSpawnerDef(string id) : base (id)
		{
			// Set before CacheGSData runs, so the config path for this spawner is in place when
			// its properties are read.
			fullConfigPath = CONFIG_PATH + "." + id;

			CacheGSData();
		}

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<PlaceableSpawnerDef>();

		protected override void CacheGSData()
		{
			if (!TryGetConfigProperty<string>(BUILDING_ID_KEY, out cachedBuildingId, true))
			{
				logger.Error("Placeable Spawner {0} has invalid building id", id);
			}
			// Loot table and lockbox ids are optional, so a failed read is not logged.
			TryGetConfigProperty<string>(LOOT_TABLE_ID_KEY, out cachedLootTableId, true);
			TryGetConfigProperty<string>(LOCKBOX_ID_KEY, out cachedLockboxId, true);
			string tempStr;
			// Each duration string is converted only when it is read. On failure the field keeps
			// its default of 0 seconds and an error is logged.
			if (TryGetConfigProperty<string>(ITEM_TTL_MIN_KEY, out tempStr, true))
			{
				cachedTTLMin = Core.TimeUtils.FormattedTimeToSeconds(tempStr);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid min time-to-live.", id);
			}
			if (TryGetConfigProperty<string>(ITEM_TTL_MAX_KEY, out tempStr, true))
			{
				cachedTTLMax = Core.TimeUtils.FormattedTimeToSeconds(tempStr);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid max time-to-live.", id);
			}

			if (TryGetConfigProperty<string>(SPAWN_DELAY_MIN_KEY, out tempStr, true))
			{
				cachedSpawnDelayMin = Core.TimeUtils.FormattedTimeToSeconds(tempStr);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid min spawn delay", id);
			}
			if (TryGetConfigProperty<string>(SPAWN_DELAY_MAX_KEY, out tempStr, true))
			{
				cachedSpawnDelayMax = Core.TimeUtils.FormattedTimeToSeconds(tempStr);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid max rspawn delay", id);
			}
			if (TryGetConfigProperty<string>(RESPAWN_DELAY_MIN_KEY, out tempStr, true))
			{
				cachedRespawnDelayMin = Core.TimeUtils.FormattedTimeToSeconds(tempStr);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid min respawn delay", id);
			}
			if (TryGetConfigProperty<string>(RESPAWN_DELAY_MAX_KEY, out tempStr, true))
			{
				cachedRespawnDelayMax = Core.TimeUtils.FormattedTimeToSeconds(tempStr);
			}
			else
			{
				logger.Error("Placeable Spawner {0} has invalid max respawn delay", id);
			}

			if (!TryGetConfigProperty<int>(SPAWN_CHANCE_PERCENT_KEY, out cachedSpawnChancePercent, true))
			{
				logger.Error("Placeable Spawner {0} has invalid spawn chance percent", id);
			}
			if (!TryGetConfigProperty<int>(SPAWN_CHANCE_INCREMENT_KEY, out cachedSpawnChanceIncrement, true))
			{
				logger.Error("Placeable Spawner {0} has invalid spawn chance increment", id);
			}
			if (!TryGetConfigProperty<int>(MAX_ACTIVE_COUNT_KEY, out cachedMaxActiveCount, true))
			{
				logger.Error("Placeable Spawner {0} has invalid max active count", id);
			}
			if (!TryGetConfigProperty<int>(TOTAL_COUNT_KEY, out cachedTotalCount, true))
			{
				logger.Error("Placeable Spawner {0} has invalid total count", id);
			}

			// Spaces are stripped before splitting, so "m1, m2,m3" yields m1, m2 and m3. A missing
			// or empty value gives an empty array, so MarkerIds is never null after caching.
			string markerIdsStr;
			TryGetConfigProperty<string>(MARKER_IDS_KEY, out markerIdsStr, true);
			if (!string.IsNullOrEmpty(markerIdsStr))
			{
				markerIdsStr = Core.StringUtils.RemoveSpacesFromString(markerIdsStr);
				cachedMarkerIds = markerIdsStr.Split(',');
			}
			else
			{
				cachedMarkerIds = new string[0];
			}
		}

		public string BuildingId
		{
			get { return cachedBuildingId; }
		}

		public string LootTableId
		{
			get { return cachedLootTableId; }
		}

		public string LockboxId
		{
			get { return cachedLockboxId; }
		}

		/// <summary>
		/// Lower time-to-live bound in seconds, as converted by TimeUtils; it is 0 when the config
		/// value could not be read.
		/// </summary>
		public int TTLMin
		{
			get { return cachedTTLMin; }
		}

		public int TTLMax
		{
			get { return cachedTTLMax; }
		}

		/// <summary>
		/// UnityEngine.Random.Range with int arguments excludes its upper bound, hence the +1: with
		/// TTLMin 30 and TTLMax 60 it calls Range(30, 61) and returns a value from 30 to 60
		/// inclusive. Each read gives a new value, so keep the result if the same number is needed
		/// twice.
		/// </summary>
		public int TTL
		{
			get { return UnityEngine.Random.Range(cachedTTLMin, cachedTTLMax + 1); }
		}

		public int SpawnDelayMin
		{
			get { return cachedSpawnDelayMin; }
		}

		public int SpawnDelayMax
		{
			get { return cachedSpawnDelayMax; }
		}

		/// <summary>
		/// Random spawn delay in seconds from SpawnDelayMin to SpawnDelayMax inclusive, drawn anew
		/// on each read in the same way as TTL.
		/// </summary>
		public int SpawnDelay
		{
			get { return UnityEngine.Random.Range(cachedSpawnDelayMin, cachedSpawnDelayMax + 1); }
		}

		public int RespawnDelayMin
		{
			get { return cachedRespawnDelayMin; }
		}

		public int RespawnDelayMax
		{
			get { return cachedRespawnDelayMax; }
		}

		/// <summary>
		/// Random respawn delay in seconds, inclusive of both bounds, drawn anew on each read.
		/// </summary>
		public int RespawnDelay
		{
			get { return UnityEngine.Random.Range(cachedRespawnDelayMin, cachedRespawnDelayMax + 1); }
		}

		/// <summary>
		/// Raw integer from config; no range check is applied here, so a value outside 0 to 100
		/// passes through unchanged.
		/// </summary>
		public int SpawnChancePercent
		{
			get { return cachedSpawnChancePercent; }
		}

		public int SpawnChanceIncrement
		{
			get { return cachedSpawnChanceIncrement; }
		}

		public int MaxActiveCount
		{
			get { return cachedMaxActiveCount; }
		}

		public int TotalCount
		{
			get { return cachedTotalCount; }
		}

		public string[] MarkerIds
		{
			get { return cachedMarkerIds; }
		}
	}
}
