namespace Talrora.Social.Contacts
{
	/// <summary>A contact's player level and city (farm) name.</summary>
	public class PlayerInfo
	{
		public int PlayerLevel { get; set; }

		public string CityName { get; set; }
	}
}
