using System;
using gs;
using Core.Exceptions;
using gs.data;

namespace Talrora.Social.Competitions.Exceptions
{
	/// <summary>
	/// Thrown when a server-side failure occurs during ID generation.
	/// </summary>
	public class IdCreationFailedException : CompetitionException
	{
		/// <summary>
		/// The type of object this exception was thrown for.
		/// </summary>
		public enum ObjectType
		{
			/// <summary>
			/// Members are matched to the objecttype number: Unknown 0 through Task 4. Inserting or
			/// reordering members changes which value maps to which type.
			/// </summary>
			Unknown = 0,
			CompetitionInstance,
			Leaderboard,
			Lobby,
			Task
		}

		/// <summary>
		/// The object type field key.
		/// </summary>
		const string OBJECT_TYPE_PATH = "objecttype";

		/// <summary>
		/// Gets the type of object the failure occurred on.
		/// </summary>
		/// <value>The type.</value>
		public ObjectType Type { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="IdCreationFailedException"/> class.
		/// </summary>
		/// <param name="errorData">Data about the error.</param>
		public IdCreationFailedException(object errorData) : base(errorData)
		{
			// A missing field gives Unknown. A number outside the enum is cast without a check.
			Type = (ObjectType)gs.data.Data.Opt<int>(errorData, OBJECT_TYPE_PATH, (int)ObjectType.Unknown);
		}
	}
}
