namespace Talrora.Managers
{
	/// <summary>
	/// Constants are inlined into callers at compile time, so changing a value means rebuilding
	/// them.
	/// </summary>
	public static class ClanServerKeys
	{
		/// <summary>
		/// The key used in the clan variables section of the server configs to
		/// store the minimum player level needed to join the clan
		/// </summary>
		public const string MIN_LEVEL = "minLevel";

		/// <summary>
		/// The key used in the clan variables section of the server configs to
		/// store the join message used by some platforms for a newly joined clan
		/// member
		/// </summary>
		public const string JOIN_MESSAGE = "joinMessage";
	}
}
