using Core;
using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// NamedAsyncOpTask for finalizing a given competition instance.
	/// Returns the finalization result.
	/// </summary>
	public class FinalizeCompetitionOp : CompetitionOp
	{
		/// <summary>
		/// Path to the id within request parameters.
		/// </summary>
		const string PARAMS_ID_PATH = "id";
		/// <summary>
		/// Path to the minimum point threshold within request parameters.
		/// </summary>
		const string PARAMS_MINIMUM_POINT_THRESHOLD = "minpointthreshold";

		/// <summary>
		/// Path of the response data.
		/// </summary>
		const string RESPONSE_RESULT_PATH = "result";

		/// <summary>
		/// Constructor for FinalizeCompetitionOp.
		/// </summary>
		/// <param name="id">ID of the instance being finalized.</param>
		/// <param name="minPointThreshold">Minimum point threshold.</param>
		public FinalizeCompetitionOp(string id, int minPointThreshold)
			: base("competitions.FinalizeCompetition",
				  Data.Obj(PARAMS_ID_PATH, id, PARAMS_MINIMUM_POINT_THRESHOLD, minPointThreshold))
		{

		}

		/// <summary>
		/// The result of the finalization process.
		/// </summary>
		/// <value>The result.</value>
		public FinalizationResult Result { get; private set; }

		/// <summary>
		/// Handle successful responses.
		/// </summary>
		/// <param name="response">Response from the server.</param>
		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			// A result that fails to parse is reported through OnFailedResponse, not thrown.
			// Result stays null in that case.
			try {
				Result = new FinalizationResult(Data.Get<object>(response, RESPONSE_RESULT_PATH));
			} catch (Exception e) {
				OnFailedResponse(new APIError(e.Message));
				return;
			}
			// This runs only after Result is set. CompetitionOp then caches any returned clan and
			// calls GS.Api.Update; a clan parse failure there still fails the op.
			base.OnSuccessfulResponse(response);
		}
	}
}
