/*
 * Declares setup from a SocialVH, disposal, show and hide, and two update methods.
 */
namespace Talrora.Social
{
	public interface ISocialUC
	{
		void Init(SocialVH vh);
		void Dispose();

		void Show();
		void Hide();
		void Update();
		void UpdateView();
	}
}
