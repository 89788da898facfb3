namespace Talrora.Social.Competitions
{
	/// <summary>
	/// Competition task difficulty level,
	/// ordered in the required availability state.
	/// </summary>
	public enum TaskDifficulty
	{
		/// <summary>
		/// Values follow declaration order, so inserting a member shifts the values of the later
		/// ones.
		/// </summary>
		Easy,
		Medium,
		Hard,
		Bonus
	}
}
