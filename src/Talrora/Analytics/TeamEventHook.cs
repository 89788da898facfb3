namespace Talrora.Analytics
{
	/// <summary>A clan (team) created or edited by the player (TEAM_EVENT), with the action name.</summary>
	public class TeamEventHook : AnalyticsTracking
	{
		public TeamEventHook(string action)
			: base("TEAM_EVENT")
		{
			// Common data is added first, then the action under the key "action".
			AddCommonData();
			hookData.Add("action", action);
		}
	}
}
