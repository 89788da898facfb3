using System.Collections.Generic;
using gs.data;
using Talrora.Managers;

namespace Talrora.Analytics
{
	/// <summary>
	/// The A/B test groups the player is in (AB_TEST_GROUP, one event a test), read from the state's
	/// "abtests" map (test id to group id); sent once GS has started.
	/// </summary>
	public class AbTestGroupHook : AnalyticsTracking
	{
		public const string STATE_PATH = "abtests";

		public AbTestGroupHook(string testId, string groupId)
			: base("AB_TEST_GROUP")
		{
			AddCommonData();
			hookData.Add("test_cd", testId);
			hookData.Add("group_cd", groupId);
		}

		public static void TrackAbTestGroups()
		{
			var groups = Data.Opt<IDictionary<string, object>>(TalroraDataManager.State, STATE_PATH, null);
			if (groups == null)
			{
				return;
			}

			foreach (var group in groups)
			{
				AnalyticsManager.TrackEvent(new AbTestGroupHook(group.Key, group.Value == null ? null : group.Value.ToString()));
			}
		}
	}
}
