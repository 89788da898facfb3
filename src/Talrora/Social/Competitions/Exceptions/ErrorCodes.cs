using gs;

namespace Talrora.Social.Competitions.Exceptions
{
	/// <summary>
	/// Error codes that can be returned by competition ops.
	/// </summary>
	public static class ErrorCodes
	{
		/// <summary>
		/// Zero has no case in MapErrorCode, so it maps to null like any unrecognised code.
		/// </summary>
		public const int UNKNOWN = 0;

		public const int INVALID_ID = 1;

		public const int ALREADY_FINALIZED = 2;

		public const int INVALID_INDEX = 3;

		public const int NOT_IN_CLAN = 4;

		public const int ID_CREATION_FAILED = 5;

		public const int RESOURCE_UPDATE_FAILED = 6;

		public const int PLAYER_NOT_PARTICIPATING = 7;

		public const int NO_CURRENT_COMPETITION = 8;

		public const int BUCKET_UNFILLABLE = 9;

		/// <summary>
		/// Maps competition error codes to exceptions.
		/// If the code isn't specifically handled here, null will be returned.
		/// </summary>
		/// <returns>The error code.</returns>
		/// <param name="code">Error code.</param>
		/// <param name="data">Data from the error.</param>
		public static CompetitionException MapErrorCode(int code, object data)
		{
			// Each case must match a constant above. A code without a case, including UNKNOWN,
			// returns null, so callers must handle a null result.
			switch(code)
			{
			case INVALID_ID:
				return new InvalidIdException(data);

			case ALREADY_FINALIZED:
				return new AlreadyFinalizedException(data);

			case INVALID_INDEX:
				return new InvalidIndexException(data);

			case NOT_IN_CLAN:
				return new NotInClanException(data);

			case ID_CREATION_FAILED:
				return new IdCreationFailedException(data);

			case RESOURCE_UPDATE_FAILED:
				return new ResourceUpdateFailedException(data);

			case PLAYER_NOT_PARTICIPATING:
				return new PlayerNotParticipatingException(data);

			case NO_CURRENT_COMPETITION:
				return new NoCurrentCompetitionException(data);

			case BUCKET_UNFILLABLE:
				return new BucketUnfillableException(data);

			default:
				return null;
			}
		}
	}
}
