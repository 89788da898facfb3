using Core;
using Core.JSON;
using System;
using System.Collections.Generic;
using gs.data;

namespace Talrora.Social.Competitions
{
	/// <summary>
	/// Container for a task fill step (by arbitrary player or system).
	/// </summary>
	[Serializable]
	public class TaskBucket : IMappable
	{
		/// <summary>
		/// Path to the points required (may have already been deducted).
		/// </summary>
		const string BUCKET_SIZE_PATH = "size";
		/// <summary>
		/// Key for the ID of the player who filled the bucket.
		/// </summary>
		const string FILLED_BY_PATH = "filledby";
		
		/// <summary>
		/// Initializes a new instance of a task bucket.
		/// </summary>
		/// <param name="data">Map of data provided by server.</param>
		public TaskBucket(object data)
		{
			// Sanity checks.
			if (data == null)
				throw new ArgumentNullException("data");
			if ((IDictionary<string, object>)Data.As(data) == null)
				throw new ArgumentException("data is not a map", "data");

			FilledBy = Data.Opt<string>(data, FILLED_BY_PATH);
			// A missing size reads as -1. ToMap leaves out only 0, so a zero-size bucket reads
			// back as -1, while -1 is written explicitly.
			Size = Data.Opt<int>(data, BUCKET_SIZE_PATH, -1);
		}

		/// <summary>
		/// Initializes a new instance of a locally-initialized bucket.
		/// </summary>
		/// <param name="size">Amount of points in the bucket.</param>
		public TaskBucket(int size)
		{
			// A locally created bucket has no filler; FilledBy stays null and is left out of the
			// map.
			Size = size;
		}

		#region Properties

		/// <summary>
		/// Gets the size of the bucket.
		/// </summary>
		/// <value>The size.</value>
		public int Size { get; private set; }

		/// <summary>
		/// Gets the player ID of the player that contributed to this bucket.
		/// </summary>
		/// <value>The filled by.</value>
		public string FilledBy { get; private set; }

		public bool Dirty { get; set; }

		#endregion

		/// <summary>
		/// Generates a dictionary map version of a task bucket.
		/// </summary>
		/// <returns>Map version.</returns>
		public IDictionary<string,object> ToMap()
		{
			Dictionary<string,object> ret = Data.Obj();
			GSUtils.Set(ret, BUCKET_SIZE_PATH, Size, 0.Equals);
			GSUtils.Set(ret, FILLED_BY_PATH, FilledBy, String.IsNullOrEmpty);
			return ret;
		}
	}
}
