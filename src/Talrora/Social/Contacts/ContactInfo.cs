namespace Talrora.Social.Contacts
{
	/// <summary>What the game server tells about a contact: display, player progress and clan.</summary>
	public class ContactInfo
	{
		public DisplayInfo DisplayInfo { get; set; }

		public PlayerInfo PlayerInfo { get; set; }

		/// <summary>The contact's clan id, or null when not in a clan.</summary>
		public string ClanId { get; set; }
	}
}
