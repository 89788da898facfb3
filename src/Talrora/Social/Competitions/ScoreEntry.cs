using Core;
using Core.JSON;
using System;
using System.Collections.Generic;
using gs.data;

namespace Talrora.Social.Competitions
{
	[Serializable]
	/// <summary>
	/// Container for an individual or clan score result.
	/// </summary>
	public class ScoreEntry : IMappable, IComparable<ScoreEntry>, IEquatable<ScoreEntry>
	{
		/// <summary>
		/// Path to points in data.
		/// </summary>
		const string POINTS_PATH = "p";

		/// <summary>
		/// Path to timestamp in data.
		/// </summary>
		const string TIMESTAMP_PATH = "t";

		/// <summary>
		/// Initializes a new instance of the <see cref="ScoreEntry"/> object with provided data.
		/// </summary>
		/// <param name="data">Map of data provided by server.</param>
		public ScoreEntry(object data)
		{
			// Sanity checks.
			if (data == null)
				throw new ArgumentNullException("data");
			if ((IDictionary<string, object>)Data.As(data) == null)
				throw new ArgumentException("data is not a map", "data");

			Points = Data.Opt<int>(data, POINTS_PATH, 0);
			// A missing timestamp becomes default(DateTime), which ToMap treats as absent and
			// leaves out.
			Timestamp = GSUtils.Opt<long,DateTime>(data, TIMESTAMP_PATH, DateUtils.FromTimestampMS, default(DateTime));
		}

		/// <summary>
		/// Gets the points.
		/// </summary>
		/// <value>The points.</value>
		public int Points { get; private set; }

		/// <summary>
		/// Gets the timestamp.
		/// </summary>
		/// <value>The timestamp.</value>
		public DateTime Timestamp { get; private set; }

		/// <summary>
		/// Generates a dictionary map version of ScoreEntry.
		/// </summary>
		/// <returns>Map version.</returns>
		public IDictionary<string,object> ToMap()
		{
			Dictionary<string,object> ret = Data.Obj();
			// Zero points are left out of the map; the constructor's default of 0 restores them on
			// read.
			GSUtils.Set(ret, POINTS_PATH, Points, 0.Equals);
			
			// Timestamp is optional.
			if (Timestamp != default(DateTime))
				Data.Set(ret, TIMESTAMP_PATH, DateUtils.ToTimestampMS(Timestamp));
			
			return ret;
		}

		/// <summary>
		/// Is this instance dirty?
		/// </summary>
		public bool Dirty { get; set; }

		/// <summary>
		/// Compares to another instance of a ScoreEntry.
		/// </summary>
		/// <returns>
		/// Less than 0 if this instance is behind other, 0 if it is equal to other, and greater than 0 if it's ahead of other.
		/// </returns>
		public int CompareTo(ScoreEntry other)
		{
			// Null is always sorted at the end of the list.
			if (other == null)
				return 1;
			
			// Points matter more than timestamp.
			int pointsCompare = Points.CompareTo(other.Points);
			if (pointsCompare != 0)
				return pointsCompare;
			
			// The arguments are reversed, so an earlier timestamp compares greater. On equal
			// points, whoever scored first ranks ahead.
			return other.Timestamp.CompareTo(Timestamp);
		}

		/// <summary>
		/// Determine if two values are equal.
		/// </summary>
		/// <returns>True if the parameter has the same points and timestamp as the calling instance.</returns>
		/// <param name="other">Input value.</param>
		public bool Equals(ScoreEntry other)
		{
			// This matches CompareTo: for a non-null other, it is true exactly when CompareTo
			// returns 0.
			return other != null && Points.Equals(other.Points) && Timestamp.Equals(other.Timestamp);
		}
	}
}
