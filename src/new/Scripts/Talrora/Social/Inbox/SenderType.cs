/*
 * Enumerates four inbox sender kinds; Unknown comes first, so a default value reads as Unknown.
 */
namespace Talrora.Social.Inbox
{
	public enum SenderType
	{
		Unknown,
		Player,
		Clan,
		Admin
	}
}
