/*
 * Competition error built for error code NOT_IN_CLAN, carrying only the error data.
 */
using gs;

namespace Talrora.Social.Competitions.Exceptions
{
	public class NotInClanException : CompetitionException
	{
		public NotInClanException(object errorData) : base(errorData)
		{
		}
	}
}
