using gs;
using Core.Exceptions;
using gs.data;

namespace Talrora.Social.Competitions.Exceptions
{
	/// <summary>
	/// Thrown when an invalid ID is used.
	/// </summary>
	public class InvalidIdException : CompetitionException
	{
		/// <summary>
		/// Path to the id in error data.
		/// </summary>
		const string ID_PATH = "id";

		/// <summary>
		/// Gets the instance ID for the invalid instance.
		/// </summary>
		/// <value>The ID of the invalid instance.</value>
		public string Id { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidIdException"/> class.
		/// </summary>
		/// <param name="errorData">Data about the error.</param>
		public InvalidIdException(object errorData) : base(errorData)
		{
			// Id is null when the error data has no "id" field.
			Id = gs.data.Data.Opt<string>(errorData, ID_PATH, null);
		}
	}
}
