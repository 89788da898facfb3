namespace Talrora.Social.Contacts
{
	/// <summary>
	/// Networks that the social contacts can fall under, Unknown doesn't necessarily mean unrecognised.
	/// Not recognised should have whatever label exactly match
	/// </summary>
	public enum BackingNetwork
	{
		/// <summary>
		/// None is the first member, so an unset BackingNetwork field reads as no network.
		/// </summary>
		None, //Explicitly saying that there is no network, this should only be used for when there are no contacts because of no network connection
		Unknown,
		LANVANIA,
		Facebook
	}
}
