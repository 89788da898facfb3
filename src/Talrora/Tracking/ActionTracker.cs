using System.Collections.Generic;
using gs.data;
using Talrora.Managers;

namespace Talrora.Tracking
{
	/// <summary>
	/// Counts the player's actions (goods collected, buildings constructed, quests completed...) in the state at
	/// "actiontracker.<path>", so quests and commands can test them. A path is its parts joined with '.'.
	/// </summary>
	public static class ActionTracker
	{
		public const string STATE_PATH = "actiontracker";
		public const string PATH_SEPARATOR = ".";

		private static IDictionary<string, object> State
		{
			get { return Data.GetOSD<IDictionary<string, object>>(TalroraDataManager.State, STATE_PATH, new Dictionary<string, object>()); }
		}

		public static string ConstructPath(params string[] parts)
		{
			return string.Join(PATH_SEPARATOR, parts);
		}

		/// <summary>Adds count to the path's count. A count of 0 resets the path.</summary>
		public static void Track(string path, long count = 1)
		{
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			long total = count == 0 ? 0 : GetTrackCount(path) + count;
			Data.Set(State, path, total);
		}

		public static long GetTrackCount(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return 0;
			}
			return Data.Opt<long>(State, path, 0);
		}

		public static List<string> GetTrackingKeysThatContainString(string value)
		{
			List<string> keys = new List<string>();
			CollectKeys(State, null, value, keys);
			return keys;
		}

		private static void CollectKeys(IDictionary<string, object> map, string prefix, string value, List<string> keys)
		{
			foreach (KeyValuePair<string, object> pair in map)
			{
				string path = prefix == null ? pair.Key : prefix + PATH_SEPARATOR + pair.Key;
				IDictionary<string, object> child = pair.Value as IDictionary<string, object>;
				if (child != null)
				{
					CollectKeys(child, path, value, keys);
				}
				else if (path.Contains(value))
				{
					keys.Add(path);
				}
			}
		}
	}
}
