/*
 * Declares a callback that receives a SocialNotificationType and an integer value.
 */
namespace Talrora.Social
{
	public interface ISocialNotificationListener
	{
		void OnNotificationUpdate(SocialNotificationType type, int value);
	}
}
