using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Talrora.Social.Competitions.Exceptions;
using Talrora.AsyncTasks;
using gs;
using gs.data;
using Talrora.Social.Clans;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// Base class for competition ops.
	/// </summary>
	public abstract class CompetitionOp : NamedAsyncOpTask
	{

		/// <value>
		/// The updated clan returned from Request with skip updates.
		/// </value>
		const string RESPONSE_CLAN_PATH = "clan";

		/// <summary>
		/// Initializes a new instance of a competition request.
		/// </summary>
		/// <param name="opId">Operation ID.</param>
		/// <param name="requestData">Data to send.</param>
		protected CompetitionOp(string opId, IDictionary<string, object> requestData = null)
			: base(opId, requestData)
		{
		}

		/// <summary>
		/// Gets the updated clan returned from Request with skip updates.
		/// </summary>
		/// <value>The updated clan.</value>
		public gs.clan.Clan UpdatedClan { get; private set; }

		/// <summary>
		/// Implementation for mapping errors from the server to an op's error object.
		/// </summary>
		/// <param name="errorData">Data returned about the error (forwarded to APIError class if no transformation occurs).</param>
		protected override APIError MapErrorCode(object errorData)
		{
			// A missing "error" field reads as code 0. Codes that ErrorCodes does not map fall
			// back to the base mapping with the raw error data.
			int errorCode = Data.Opt<int>(errorData, "error", 0);
			return ErrorCodes.MapErrorCode(errorCode, errorData) ?? base.MapErrorCode(errorData);
		}

		/// <summary>
		/// Called on successful responses to perform additional work.
		/// </summary>
		/// <param name="response">The response from the server.</param>
		protected override void OnSuccessfulResponse(IDictionary<string,object> response)
		{
			try
			{
				// The clan is optional in responses. When present it is cached through
				// ClientClanManager, and the cached clan becomes UpdatedClan.
				if (Data.Has<IDictionary<string,object>>(response, RESPONSE_CLAN_PATH))
				{
					UpdatedClan = ClientClanManager.CacheClan(GS.Api.ClanManager.createLocal(Data.Get<IDictionary<string,object>>(response, RESPONSE_CLAN_PATH)))
						.Clan;
				}
			}
			catch (Exception e)
			{
				// A clan that fails to parse turns the whole op into a failure. The return skips
				// base success handling and GS.Api.Update.
				OnFailedResponse(new APIError(e.Message));
				return;
			}
			// UpdatedClan is already set when base success handling runs.
			base.OnSuccessfulResponse(response);
			GS.Api.Update();
		}
	}
}
