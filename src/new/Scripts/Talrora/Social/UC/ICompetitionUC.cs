namespace Talrora.Social
{
	/// <summary>
	/// Same lifecycle members as ISocialUC, plus HandlesTabClick, which can cancel a tab change or
	/// redirect it through the ref argument.
	/// </summary>
	public interface ICompetitionUC
	{
		void Init(CompetitionVH vh);
		void Dispose();

		void Show();
		void Hide();
		void Update();
		void UpdateView();

		/// <summary>
		/// This function is called after one of the tabbing buttons is clicked.
		/// You can cancel the tab clicking by returning false in this function.
		/// The function can also change the target tab, to redirect to another tab.
		/// </summary>
		/// <param name="tabIndex">Tab index that was clicked on.</param>
		/// <param name="targetTab">Ref to the target tab, can be changed to another value if needed.</param>
		bool HandlesTabClick( int tabIndex, ref int targetTab);
	}
}
