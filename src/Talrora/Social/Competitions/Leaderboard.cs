using Core;
using Core.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;

namespace Talrora.Social.Competitions
{
	/// <summary>
	/// Container for a competition leaderboard.
	/// </summary>
	public class Leaderboard
	{
		/// <summary>
		/// Path to entry data in data.
		/// </summary>
		const string ENTRIES_PATH = "entries";

		/// <summary>
		/// Container for a leaderboard entry.
		/// </summary>
		public class Entry
		{
			/// <summary>
			/// Path to the clan ID in data.
			/// </summary>
			const string CLAN_ID_PATH = "id";

			/// <summary>
			/// Initializes a new instance of the <see cref="Entry"/> object with provided data.
			/// </summary>
			/// <param name="clanId">Id of the clan for this entry.</param>
			/// <param name="data">Map of data provided by server.</param>
			public Entry(string clanId, object data)
			{
				// Sanity checks.
				if (data == null)
					throw new ArgumentNullException("data");
				if ((IDictionary<string, object>)Data.As(data) == null)
					throw new ArgumentException("data is not a map", "data");

				// The clan ID comes from the key in the entries dictionary, not from the entry's
				// own map.
				ClanId = clanId;
				// The whole entry map is handed to ScoreEntry, which reads its points and
				// timestamp keys.
				Points = new ScoreEntry(data);
			}

			/// <summary>
			/// Gets the Clan Id.
			/// </summary>
			/// <value>The clan id.</value>
			public string ClanId { get; private set; }

			/// <summary>
			/// Gets the score entry result for this clan.
			/// </summary>
			/// <value>The points.</value>
			public ScoreEntry Points { get; private set; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Leaderboard"/> object with provided data.
		/// </summary>
		/// <param name="data">Map of data provided by server.</param>
		public Leaderboard(object data)
		{
			// Sanity checks.
			if (data == null)
				throw new ArgumentNullException("data");
			if ((IDictionary<string, object>)Data.As(data) == null)
				throw new ArgumentException("data is not a map", "data");

			// With no entries the board is empty. One entry that is not a map throws and fails the
			// whole board. The sort puts the highest points first. On a tie, the earlier timestamp
			// ranks higher: two clans on 100 points at 10:00 and 10:05 come out 10:00 first.
			Entries = GSUtils.OptDictionary<object>(
				data,
				ENTRIES_PATH,
				(object x) => x,
				new Dictionary<string, object>())
				.Select((kvp) => new Entry(kvp.Key, kvp.Value))
				.OrderByDescending((x) => x.Points)
				.ToArray();
		}

		/// <summary>
		/// Gets the entries.
		/// </summary>
		/// <value>The entries.</value>
		public Entry[] Entries { get; private set; }
    }
}
