/*
 * Gives the social and clan competition screens alias names for event names in EventTypes. Each
 * value is a compile-time copy of its EventTypes constant, so an alias always equals its source
 * after a rebuild.
 */
namespace Talrora.Events
{
	/// <summary>
	/// Event names of the social and clan competition screens, by the names those screens use; the values are
	/// those of EventTypes.
	/// </summary>
	public static class GlobalEvents
	{
		/// <summary>
		/// The alias drops the _EVENT suffix of its source, but the string value is the same.
		/// </summary>
		public const string SOCIAL_TAB_CLICKED = EventTypes.SOCIAL_TAB_CLICKED_EVENT;
		/// <summary>
		/// The alias drops the _PRESSED suffix of its source, so listeners using either name get
		/// the same value.
		/// </summary>
		public const string CLAN_COMP_GET_NEW_TASK = EventTypes.CLAN_COMP_GET_NEW_TASK_PRESSED;
		public const string CLAN_COMP_GET_TASK_NOW_PRESSED = EventTypes.CLAN_COMP_GET_TASK_NOW_PRESSED;
		public const string CLAN_COMP_TRASH_PRESSED = EventTypes.CLAN_COMP_TRASH_PRESSED;
		public const string CLAN_COMP_PREVIEW_NEXT_TASK_PRESSED = EventTypes.CLAN_COMP_PREVIEW_NEXT_TASK_PRESSED;
		public const string CLAN_COMP_ON_TASK_SELECT_PRESSED = EventTypes.CLAN_COMP_ON_TASK_SELECT_PRESSED;
		public const string CLAN_COMP_BUCKET_PRESSED = EventTypes.CLAN_COMP_BUCKET_PRESSED;
		public const string CLAN_COMP_OPEN_LEADERBOARD_PRESSED = EventTypes.CLAN_COMP_OPEN_LEADERBOARD_PRESSED;
		public const string CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED = EventTypes.CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED;
		public const string CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED = EventTypes.CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED;
		public const string CLAN_COMP_LEAGUE_INFO_PRESSED = EventTypes.CLAN_COMP_LEAGUE_INFO_PRESSED;
		public const string CLAN_COMP_LEADERBOARD_VIEW_PRESSED = EventTypes.CLAN_COMP_LEADERBOARD_VIEW_PRESSED;
		public const string CLAN_COMP_CURRENT_TASK_EXPIRED = EventTypes.CLAN_COMP_CURRENT_TASK_EXPIRED;
	}
}
