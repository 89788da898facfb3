using System;
namespace Talrora.Analytics
{
	/// <summary>
	/// Provides performance statistics over the last session to the backend server for tracking how effectively the game is running.
	/// </summary>
	public class GameStatsTracking : AnalyticsTracking
	{
		private const int MB_TO_KB_MULTIPLIER = 1024;

		public GameStatsTracking(int playerLevel, float minFps, float maxFps, float avgFps)
			: base("GAME_STATS")
		{
			AddCommonData();

			hookData.Add("disk", 0);
			hookData.Add("total_disk", 0);
			hookData.Add("min_fps", minFps);
			hookData.Add("fps", avgFps);
			// Managed heap bytes, read without forcing a collection.
			hookData.Add("mem", GC.GetTotalMemory(false));
			hookData.Add("max_mem", hookData["mem"]); // use mem since memory usage at the end of the session will be the highest value
			// systemMemorySize is in megabytes, so 4096 MB becomes 4194304.
			hookData.Add("total_memory", UnityEngine.SystemInfo.systemMemorySize * MB_TO_KB_MULTIPLIER);
			hookData.Add("position", string.Format("level up {0}", playerLevel));
		}
	}
}
