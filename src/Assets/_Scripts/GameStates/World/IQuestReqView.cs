/*
 * Declares a view initialized from a QuestDetailsView, with update, cleanup and dispose methods.
 */
namespace Talrora.GameStates.World
{
	public interface IQuestReqView
	{
		void Init(QuestDetailsView questDetailsView);
		void Cleanup();
		void Dispose();
		void UpdateView();
	}
}
