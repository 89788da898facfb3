using gs;
using Core.Exceptions;
using gs.data;

namespace Talrora.Social.Competitions.Exceptions
{
	/// <summary>
	/// Thrown when attempting to finalize a competition instance that was already finalized.
	/// </summary>
	public class AlreadyFinalizedException : CompetitionException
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
		/// Initializes a new instance of the <see cref="AlreadyFinalizedException"/> class.
		/// </summary>
		/// <param name="errorData">Data about the error.</param>
		public AlreadyFinalizedException(object errorData) : base(errorData)
		{
			// Id is null when the error data has no "id" field.
			Id = gs.data.Data.Opt<string>(errorData, ID_PATH, null);
		}
	}
}
