using gs;

namespace Talrora.Social.Competitions.Exceptions
{
	/// <summary>
	/// Thrown when an operation requires a current competition but none exists.
	/// </summary>
	public class NoCurrentCompetitionException : CompetitionException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NoCurrentCompetitionException"/> class.
		/// </summary>
		/// <param name="errorData">Data about the error.</param>
		public NoCurrentCompetitionException(object errorData) : base(errorData)
		{
		}
	}
}
