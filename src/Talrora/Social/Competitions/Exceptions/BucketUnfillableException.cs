using gs;
using Core.Exceptions;
using gs.data;

namespace Talrora.Social.Competitions.Exceptions
{
	/// <summary>
	/// Thrown when attempting to fill a bucket in a fail-fast way that would kill the task.
	/// </summary>
	public class BucketUnfillableException : CompetitionException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BucketUnfillableException"/> class.
		/// </summary>
		/// <param name="errorData">Data about the error.</param>
		public BucketUnfillableException(object errorData) : base(errorData)
		{
		}
	}
}
