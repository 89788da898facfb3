using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// NamedAsyncOpTask for querying a competition instance.
	/// </summary>
	public class GetCompetitionInstanceOp : CompetitionOp
	{
		/// <summary>
		/// Response path to the competition instance.
		/// </summary>
		const string RESPONSE_COMPETITION_INSTANCE_PATH = "instance";

		/// <summary>
		/// Constructor for GetCompetitionInstanceOp
		/// </summary>
		/// <param name="id">ID of the instance being queried.</param>
		public GetCompetitionInstanceOp(string id)
			: base("competitions.GetCompetitionInstance", Data.Obj("id", id))
		{
		}

		/// <summary>
		/// Gets the resultant instance.
		/// </summary>
		/// <value>The result.</value>
		public CompetitionInstance Result { get; private set; }

		/// <summary>
		/// Handle successful responses.
		/// </summary>
		/// <param name="response">Response from the server.</param>
		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			// A missing or malformed instance fails the op instead of throwing. Result stays null
			// and the clan handling in CompetitionOp is skipped.
			try {
				Result = new CompetitionInstance(Data.Get<object>(response, RESPONSE_COMPETITION_INSTANCE_PATH));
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
