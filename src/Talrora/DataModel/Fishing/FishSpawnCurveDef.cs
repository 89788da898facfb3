/*
 * Turns a spawn curve's config list into entries, each pairing a player level range with a weight.
 * The entries are rebuilt whenever CacheGSData runs and keep the config order.
 */
using System.Collections.Generic;
using Core.Types;
using gs.data;

namespace Talrora.DataModel.Fishing
{
	/// <summary>
	/// How likely a fish is to spawn by player level (config "fishspawncurves.&lt;id&gt;": [{minlevel, maxlevel, weight}]).
	/// </summary>
	public class FishSpawnCurveDef : BaseDefinition
	{
		public const string CONFIG_PATH = "fishspawncurves";
		public const string MIN_LEVEL_KEY = "minlevel";
		public const string MAX_LEVEL_KEY = "maxlevel";
		public const string WEIGHT_KEY = "weight";

		public class FishSpawnCurveEntryDef
		{
			public FishSpawnCurveEntryDef(Range<int> levelRange, float weight)
			{
				LevelRange = levelRange;
				Weight = weight;
			}

			public Range<int> LevelRange { get; private set; }
			public float Weight { get; private set; }
		}

		private List<FishSpawnCurveEntryDef> entries = new List<FishSpawnCurveEntryDef>();

		public FishSpawnCurveDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			// Clearing first keeps a second CacheGSData call from appending a duplicate of every
			// entry.
			entries.Clear();
			IList<object> data = Data.Opt<IList<object>>(Talrora.Managers.TalroraDataManager.Config, fullConfigPath, null);
			// With no list at the path, the curve is left with no entries.
			if (data == null)
			{
				return;
			}
			foreach (object entry in data)
			{
				// A missing minlevel becomes 1 and a missing maxlevel copies minlevel, so
				// {minlevel 5, weight 2} covers only level 5. A missing weight is 0.
				int minLevel = Data.Opt<int>(entry, MIN_LEVEL_KEY, 1);
				int maxLevel = Data.Opt<int>(entry, MAX_LEVEL_KEY, minLevel);
				entries.Add(new FishSpawnCurveEntryDef(new Range<int>(minLevel, maxLevel), Data.Opt<float>(entry, WEIGHT_KEY, 0f)));
			}
		}

		public IList<FishSpawnCurveEntryDef> FishSpawnCurveEntries { get { return entries; } }
	}
}
