using Core;
using System;
using System.Collections.Generic;
using gs.data;
using Core.JSON;

namespace Talrora.Social.Competitions
{
	[Serializable]
	/// <summary>
	/// Container for a competition's finalization result.
	/// </summary>
	public class FinalizationResult : IMappable
	{
		/// <summary>
		/// The minimum ranking a clan must have to get a bonus.
		/// </summary>
		const int BONUS_REWARDS_MAX_RANK = 2;

		/// <summary>
		/// Clan's league going into a competition.
		/// </summary>
		const string OLD_LEAGUE_PATH = "oldleague";

		/// <summary>
		/// Clan's league going out of a competition.
		/// </summary>
		const string NEW_LEAGUE_PATH = "newleague";

		/// <summary>
		/// Clan's rank coming out of a competition (zero indexed where 0 = 1st).
		/// </summary>
		const string RANK_PATH = "rank";

		/// <summary>
		/// Clan's movement out of a competition (negative is bad).
		/// </summary>
		const string MOVEMENT_PATH = "movement";

		/// <summary>
		/// Initializes a new instance of the <see cref="FinalizationResult"/> object with provided data.
		/// </summary>
		/// <param name="data">Map of data provided by server.</param>
		public FinalizationResult(object data)
		{
			// Sanity checks.
			if (data == null)
				throw new ArgumentNullException("data");
			if ((IDictionary<string, object>)Data.As(data) == null)
				throw new ArgumentException("data is not a map", "data");

			// Missing leagues default to "league-1", so an empty map still yields non-null league
			// strings.
			OldLeague = Data.Opt<string>(data, OLD_LEAGUE_PATH, "league-1");
			NewLeague = Data.Opt<string>(data, NEW_LEAGUE_PATH, "league-1");
			// Rank is zero-based: 0 shows as "1" in DisplayRank. DoesClanGetBonus holds for ranks
			// 0 to 2, the top three places. A missing rank defaults to 0, so a result without one
			// counts as first place and gets the bonus.
			Rank = Data.Opt<int>(data, RANK_PATH, 0);
			// Negative movement means the clan went down; missing reads as no movement.
			Movement = Data.Opt<int>(data, MOVEMENT_PATH, 0);
		}

		/// <summary>
		/// Gets the old league.
		/// </summary>
		/// <value>The old league.</value>
		public string OldLeague { get; private set; }

		/// <summary>
		/// Gets the new league.
		/// </summary>
		/// <value>The new league.</value>
		public string NewLeague { get; private set; }

		/// <summary>
		/// Gets the rank.
		/// </summary>
		/// <value>The rank.</value>
		public int Rank { get; private set; }

		/// <summary>
		/// Gets the movement.
		/// </summary>
		/// <value>The movement.</value>
		public int Movement { get; private set; }

		/// <summary>
		/// Is this result dirty?
		/// </summary>
		public bool Dirty { get; set; }

		/// <summary>
		/// Gets the rank as a user-friendly string.
		/// </summary>
		public string DisplayRank { get { return (Rank+1).ToString(); } }

		/// <summary>
		/// Does the clan get loot. Determined by clan's rank.
		/// </summary>
		public bool DoesClanGetBonus { get { return Rank <= BONUS_REWARDS_MAX_RANK; } }

		/// <summary>
		/// Generates a dictionary map version of FinalizationResult.
		/// </summary>
		/// <returns>Map version.</returns>
		public IDictionary<string,object> ToMap()
		{
			// All four keys are always written, so the map round-trips through the constructor
			// without relying on its defaults.
			return Data.Obj(
				OLD_LEAGUE_PATH, OldLeague,
				NEW_LEAGUE_PATH, NewLeague,
				RANK_PATH, Rank,
				MOVEMENT_PATH, Movement);
		}
	}
}
