/*
 * Holds event name constants and looks up each event's token in the config under "analytics." plus
 * the name, returning an empty string when none is set.
 */
using Talrora.Managers;
using gs.util;
using gs.data;

namespace Talrora.Analytics
{
	public static class AdjustEvents
	{
		public const string SALE = "adjust_event_sale";
		public const string SIGNUP = "adjust_event_signup";
		public const string SIGNUP2 = "adjust_event_signup2";
		public const string SOCIAL = "adjust_event_social";

		public static string GetAdjustEventToken(string adjustEvent)
		{
			var result = Data.Opt<string>(TalroraDataManager.Config, "analytics." + adjustEvent, string.Empty);
			return result;
		}
	} 
}
