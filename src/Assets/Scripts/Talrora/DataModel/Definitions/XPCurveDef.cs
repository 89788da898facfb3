using System.Collections.Generic;
using Core;
using Talrora.Managers;
using gs;
using gs.data;
using gs.log;

namespace Talrora.DataModel
{
	/// <summary>
	/// Brief: Gets XP Entries for all levels
	/// </summary>
	public class XPCurveDef : BaseDefinition
	{
		private static gs.log.Logger logger = LoggerFactory.GetLogger<XPCurveDef>();
		
		public class XPCurveEntry
		{
			public XPCurveEntry(int level, long minXp, long maxXp)
			{
				Level = level;
				MinXp = minXp;
				MaxXp = maxXp;
			}

			public readonly int Level;
			public readonly long MinXp;
			public readonly long MaxXp;
		}

		// For now: limit the number of entries in an attempt to not block forever on bad data.
		private const int MAX_ENTRIES = 10000;
		/// <summary>
		/// XP curve keys are "l1", "l2" and so on; each value is that level's minimum XP.
		/// </summary>
		private const string PREFIX =  "l";

		private XPCurveEntry[] xpCurve;
		private int maxLevel = 1;

		public XPCurveDef(string fullConfigPath) : base(null)
		{
			this.fullConfigPath = fullConfigPath;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();
			
			xpCurve = null;

			if (!TalroraDataManager.Config.ContainsKey(fullConfigPath))
			{
				logger.Error("Path {0} missing from config.", fullConfigPath);
			}

			Dictionary<string, object> xpCurveData = Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, fullConfigPath);

			// List of ordered values read from config.
			List<long> orderedValueList = new List<long>();

			// Iterator entry id's by numbers, and add in order so we know the order they appear in.
			for (uint xpEntryId = 1; xpEntryId < MAX_ENTRIES; ++xpEntryId)
			{
				// Keys are read in numeric order until the first missing one, so a gap ends the
				// curve. At most MAX_ENTRIES - 1 levels are read. Values are used in key order and
				// are not sorted.
				string fullEntryId = PREFIX + xpEntryId.ToString();
				// If the xpCurveData does not have the entry id, then there are no more remaining.
				if (!xpCurveData.ContainsKey(fullEntryId))
				{
					break;
				}

				orderedValueList.Add(Data.Get<long>(xpCurveData, fullEntryId));
			}

			// Turn that sorted list of values into the array that we need with the numbers.
			xpCurve = new XPCurveEntry[orderedValueList.Count];
			// Each level spans its minimum up to one less than the next level's minimum; the top
			// level's max equals its min. With l1=0, l2=100 and l3=250, the levels cover 0–99,
			// 100–249 and 250–250.
			for (int listIndex = 0; listIndex < orderedValueList.Count; ++listIndex)
			{
				long minValue = orderedValueList[listIndex];

				// Default to Max.  This should only catch the top value.
				long maxValue = minValue;
				if (listIndex < orderedValueList.Count - 1)
				{
					maxValue = orderedValueList[listIndex + 1] - 1; // One less than the next minimum
				}

				int level = 1 + listIndex; // First index is level 1.
				xpCurve[listIndex] = new XPCurveEntry(level, minValue, maxValue);
			}

			// Save the max.
			if (xpCurve.Length > 0)
			{
				// With an empty curve, maxLevel stays 1.
				maxLevel = xpCurve[xpCurve.Length - 1].Level;
			}
		}

		/// <summary>
		/// Get the appropriate level for the given XP.
		/// </summary>
		/// <param name="xp">The XP value.</param>
		/// <returns>The level for the XP value.  Defaults to level 1 if the value is lower than the base level.</returns>
		public int GetLevel(long xp)
		{
			XPCurveEntry levelEntry = GetLevelEntry(xp);
			if (levelEntry != null)
			{
				return levelEntry.Level;
			}
			return 1;
		}

		/// <summary>
		/// Gets the level as described with <see cref="GetLevel"/> but with the XP Curve information.
		/// </summary>
		/// <param name="xp">The XP value.</param>
		/// <returns>The XP Curve information, or null if this config isn't configured correctly.</returns>
		public XPCurveEntry GetLevelEntry(long xp)
		{
			// Iterate the XP Curve Entries and return the first one that includes the XP value.
			for (int entryIndex = xpCurve.Length - 1; entryIndex >= 0; --entryIndex)
			{
				// Scans from the top down, so the first match is the highest level whose minimum
				// is at most xp. XP below l1 returns null, which GetLevel turns into 1.
				XPCurveEntry level = xpCurve[entryIndex];
				if (xp >= level.MinXp)
				{
					return level;
				}
			}

			return null;
		}

		/// <summary>
		/// Levels past the end are clamped to the top entry. Level 0 or below gives a negative
		/// index and throws. Returns null only for an empty curve.
		/// </summary>
		public XPCurveEntry GetLevelEntryByLevel(int level)
		{
			int index = level - 1; // First level will have an index of 0.
			int xpCurveLength = xpCurve.Length;
			if (index < xpCurveLength)
			{
				return xpCurve[index];
			}
			else if (xpCurveLength > 0)
			{
				return xpCurve[xpCurveLength - 1];
			}

			return null;
		}

		/// <summary>
		/// At or above max level this returns the top level's own minimum. With an empty curve the
		/// null entry makes it throw.
		/// </summary>
		public long GetNextLevelXp(int level)
		{
			// We can't advance past max level!
			if (level == maxLevel)
			{
				return GetLevelEntryByLevel(level).MinXp;
			}

			return GetLevelEntryByLevel(level + 1).MinXp;
		}

		public int MaxLevel { get { return maxLevel; } }
	}
}
