/*
 * Enumerates five social notification kinds: inbox, clan request, clan chat and two hubs.
 */
namespace Talrora.Social
{
	public enum SocialNotificationType
	{
		Inbox,
		ClanRequest,
		ClanChat,
		SocialHub,
		ClanHub
	}
}
