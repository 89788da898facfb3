using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// NamedAsyncOpTask for querying a leaderboard.
	/// </summary>
	public class GetLeaderboardOp : CompetitionOp
	{
		/// <summary>
		/// Response path to the leaderboard data.
		/// </summary>
		const string RESPONSE_LEADERBOARD_PATH = "leaderboard";

		/// <summary>
		/// Constructor for GetLeaderboardOp.
		/// </summary>
		/// <param name="id">ID of the instance being queried.</param>
		public GetLeaderboardOp(string id)
			: base("competitions.GetLeaderboard", Data.Obj("id", id))
		{
		}

		/// <summary>
		/// Result of the leaderboard query.
		/// </summary>
		/// <value>The result.</value>
		public Leaderboard Result { get; private set; }

		/// <summary>
		/// Handle successful responses.
		/// </summary>
		/// <param name="response">Response from the server.</param>
		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			// A missing or malformed leaderboard fails the op instead of throwing. Result stays
			// null and the shared clan handling is skipped.
			try {
				Result = new Leaderboard(Data.Get<object>(response, RESPONSE_LEADERBOARD_PATH));
			} catch (Exception e) {
				OnFailedResponse(new APIError(e.Message));
				return;
			}
			// This is reached only with a parsed Result, so clan caching never runs for a failed
			// parse.
			base.OnSuccessfulResponse(response);
		}
	}
}
