using System;

namespace Talrora.Analytics
{
	/// <summary>The end of a loading step (ITEM_LOAD_END), with its duration when its start was tracked.</summary>
	public class ItemLoadEndTracking : AnalyticsTracking
	{
		public ItemLoadEndTracking(string item)
			: base("ITEM_LOAD_END")
		{
			double now = Math.Floor((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
			double start;

			hookData.Add("load_item", item);
			hookData.Add("event_unix_tm", now.ToString());
			if (ItemLoadStartTracking.StartTimestamps.TryGetValue(item, out start))
			{
				ItemLoadStartTracking.StartTimestamps.Remove(item);
				hookData.Add("duration", now - start);
			}
		}
	}
}
