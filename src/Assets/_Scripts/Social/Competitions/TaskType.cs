namespace Talrora.Social.Competitions
{
	/// <summary>
	/// Competition task type.
	/// </summary>
	public enum TaskType
	{
		/// <summary>
		/// Required resources in farming, training and fishing.
		/// </summary>
		Trains,

		/// <summary>
		/// Required products in MEWPS machines.
		/// </summary>
		MPS,

		/// <summary>
		/// Required resources in user inventory to be collected with "collect" type.
		/// </summary>
		Have,

		/// <summary>
		/// Required characters to be added.
		/// </summary>
		TurnIn,

		/// <summary>
		/// Required fish types to be caught with Fishing tool.
		/// </summary>
		Fishing,

		/// <summary>
		/// Required plant types to be harvested.
		/// </summary>
		Harvest,

		/// <summary>
		/// Required resource types the user have to collect.
		/// </summary>
		Collect
	}
}
