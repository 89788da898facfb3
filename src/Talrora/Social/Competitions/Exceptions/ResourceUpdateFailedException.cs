using gs;

namespace Talrora.Social.Competitions.Exceptions
{
	/// <summary>
	/// Class for server side resource update failure.
	/// </summary>
	public class ResourceUpdateFailedException : CompetitionException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ResourceUpdateFailedException"/> class.
		/// </summary>
		/// <param name="errorData">Data about the error.</param>
		public ResourceUpdateFailedException(object errorData) : base(errorData)
		{
		}
	}
}
