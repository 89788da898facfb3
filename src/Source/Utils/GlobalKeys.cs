/*
 * Holds string key constants for a social-features flag and five icon ids.
 */
namespace Talrora.Utils
{
	public static class GlobalKeys
	{
		public const string SOCIAL_FEATURES_ENABLED = "social-features-enabled";

		/// <summary>
		/// All the icon keys share the icon- prefix.
		/// </summary>
		public const string ICON_CLUBHOUSE = "icon-clubhouse";
		public const string ICON_FEEDING = "icon-feeding";
		public const string ICON_FISHING = "icon-fishing";
		public const string ICON_MEWPS = "icon-mewps";
		public const string ICON_TRAIN = "icon-train";
	}
}
