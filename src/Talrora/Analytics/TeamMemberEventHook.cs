namespace Talrora.Analytics
{
	/// <summary>
	/// A clan member action (TEAM_MEMBER_EVENT): apply, approve, decline, promote, demote, kick, leave, report, with
	/// the clan, an optional source (e.g. the new rank or "Auto") and the member it was done to.
	/// </summary>
	public class TeamMemberEventHook : AnalyticsTracking
	{
		public TeamMemberEventHook(string clanId, string action, string source = null, string target = null)
			: base("TEAM_MEMBER_EVENT")
		{
			AddCommonData();
			hookData.Add("team_id", clanId);
			hookData.Add("action", action);
			// A null or empty source or target is left out of the event entirely, not sent as an
			// empty value.
			if (!string.IsNullOrEmpty(source))
			{
				hookData.Add("src", source);
			}

			if (!string.IsNullOrEmpty(target))
			{
				hookData.Add("target_id", target);
			}
		}
	}
}
