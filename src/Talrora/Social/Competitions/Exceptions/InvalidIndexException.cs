using System;
using gs;
using Core.Exceptions;
using gs.data;

namespace Talrora.Social.Competitions.Exceptions
{
	/// <summary>
	/// Thrown when attempting to perform a task bucket operation with an invalid bucket index.
	/// </summary>
	public class InvalidIndexException : CompetitionException
	{
		/// <summary>
		/// Path to the index in error data.
		/// </summary>
		const string INDEX_PATH = "index";

		/// <summary>
		/// Gets the index used.
		/// </summary>
		/// <value>The index.</value>
		public int Index { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidIndexException"/> class.
		/// </summary>
		/// <param name="errorData">Data about the error.</param>
		public InvalidIndexException(object errorData) : base(errorData)
		{
			// A missing index reads as 0, so it cannot be told apart from a real index 0.
			Index = gs.data.Data.Opt<int>(errorData, INDEX_PATH, 0);
		}
	}
}
