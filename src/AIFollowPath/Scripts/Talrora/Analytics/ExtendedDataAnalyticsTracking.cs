using System.Collections.Generic;
using Core;
namespace Talrora.Analytics
{
	/// <summary>
	/// A tracking object primarily used to infuse the tracking data with 
	/// custom values that can't be determined at compile time, or are not 
	/// directly associated with a specific tracking object.
	/// </summary>
	public class ExtendedDataAnalyticsTracking : AnalyticsTracking
	{
		/// <summary>
		/// addCommon defaults to false, so player fields are included only when asked for.
		/// </summary>
		public ExtendedDataAnalyticsTracking(string hook, IEnumerable<KeyValuePair<string, object>> exData, bool addCommon = false)
			: base(hook)
		{
			if (addCommon)
			{
				AddCommonData();
			}
			hookData.AddRange(exData);
		}
	}
}
