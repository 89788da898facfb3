namespace Talrora.Social.Contacts
{
	/// <summary>A contact's display name and image (avatar texture asset id or url).</summary>
	public class DisplayInfo
	{
		public string Name { get; set; }

		public string Image { get; set; }
	}
}
