/*
 * Caches a fishing tool's action, radius, move distance, level requirement and great catch chance
 * from its config, on top of the base item data, for read-only access.
 */
namespace Talrora.DataModel.Fishing
{
	/// <summary>
	/// A fishing tool (config "fishingtools.&lt;id&gt;"): action, radius, move distance, level and great catch chance.
	/// </summary>
	public class FishingToolDef : ItemDef
	{
		public const string CONFIG_PATH = "fishingtools";
		public const string ACTION_KEY = "action";
		public const string RADIUS_KEY = "radius";
		public const string MOVE_DIST_KEY = "movedist";
		public const string LEVEL_REQ_KEY = "levelreq";
		public const string GREAT_CATCH_CHANCE_KEY = "greatcatchchance";

		public enum ToolAction
		{
			Lure,
			Net,
			DestroyObstacle,
			Radar,
			Move
		}

		private ToolAction cachedActionType;
		private float cachedRadius;
		private float cachedMoveDist;
		private int cachedLevelReq;
		private float cachedGreatCatchChance;

		public FishingToolDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();
			// A missing action string is passed as null to StringToEnum, with Lure given as its
			// fallback value.
			cachedActionType = Core.EnumUtils.StringToEnum<ToolAction>(gs.data.Data.Opt<string>(Config, ACTION_KEY, null), ToolAction.Lure);
			// Radius, move distance and great catch chance default to 0, and the level requirement
			// defaults to 1. A tool missing all of these has no radius, no move distance and needs
			// level 1.
			cachedRadius = gs.data.Data.Opt<float>(Config, RADIUS_KEY, 0f);
			cachedMoveDist = gs.data.Data.Opt<float>(Config, MOVE_DIST_KEY, 0f);
			cachedLevelReq = gs.data.Data.Opt<int>(Config, LEVEL_REQ_KEY, 1);
			cachedGreatCatchChance = gs.data.Data.Opt<float>(Config, GREAT_CATCH_CHANCE_KEY, 0f);
		}

		public ToolAction ActionType { get { return cachedActionType; } }
		public float Radius { get { return cachedRadius; } }
		public float MoveDist { get { return cachedMoveDist; } }
		public int LevelReq { get { return cachedLevelReq; } }
		public float GreatCatchChance { get { return cachedGreatCatchChance; } }
	}
}
