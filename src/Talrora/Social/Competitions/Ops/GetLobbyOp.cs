using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// NamedAsyncOpTask for querying the competition lobby.
	/// </summary>
	public class GetLobbyOp : CompetitionOp
	{
		/// <summary>
		/// Response path to the clan data.
		/// </summary>
		const string RESPONSE_LOBBY_DATA_PATH = "lobby";

		/// <summary>
		/// Constructor for GetLobbyOp.
		/// </summary>
		public GetLobbyOp()
			: base("competitions.GetLobby")
		{
		}

		/// <summary>
		/// Result of the lobby query.
		/// </summary>
		/// <value>The result.</value>
		public LobbyClanData Result { get; private set; }

		/// <summary>
		/// Handle successful responses.
		/// </summary>
		/// <param name="response">Response from the server.</param>
		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			// Base success handling runs only after Result has parsed.
			try {
				Result = new LobbyClanData(Data.Get<object>(response, RESPONSE_LOBBY_DATA_PATH));
				base.OnSuccessfulResponse(response);
			} catch (Exception e) {
				// A missing or malformed lobby map ends the op as a failure carrying the exception
				// message.
				OnFailedResponse(new APIError(e.Message));
			}
		}
	}
}
