using System;
using System.Collections.Generic;

namespace Talrora.Analytics
{
	/// <summary>
	/// The start of a loading step (ITEM_LOAD_START), e.g. "gs", "managers", "world". A negative timestamp means
	/// now. The start is kept so that ItemLoadEndTracking can give the step's duration.
	/// </summary>
	public class ItemLoadStartTracking : AnalyticsTracking
	{
		internal static readonly Dictionary<string, double> StartTimestamps = new Dictionary<string, double>();

		public ItemLoadStartTracking(string item, double unixTimestamp)
			: base("ITEM_LOAD_START")
		{
			if (unixTimestamp < 0)
			{
				unixTimestamp = Math.Floor((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
			}
			StartTimestamps[item] = unixTimestamp;

			hookData.Add("load_item", item);
			hookData.Add("event_unix_tm", unixTimestamp.ToString());
		}
	}
}
