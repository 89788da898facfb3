/*
 * Abstract base for the competition errors that ErrorCodes.MapErrorCode builds from server error
 * data.
 */
using gs;
using Core.Exceptions;

namespace Talrora.Social.Competitions.Exceptions
{
	/// <summary>
	/// Competitions exception.
	/// </summary>
	public abstract class CompetitionException : AsyncOpException
	{
		protected CompetitionException(object errorData) : base(errorData)
		{
		}
	}
}
