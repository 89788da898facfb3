/*
 * Declares content setup from a SocialHubVH, disposal, general updates and tab-specific updates.
 */
namespace Talrora.Social
{
	public interface ISocialContentController
	{
		void InitContent(SocialHubVH vh);
		void DisposeContent();

		void UpdateContent();
		void Update();
		void UpdateForTab(int tabIndex);
	}
}
