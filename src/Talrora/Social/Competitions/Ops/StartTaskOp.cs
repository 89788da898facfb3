using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// NamedAsyncOpTask for starting an arbitrary task.
	/// </summary>
	public class StartTaskOp : CompetitionOp
	{
		/// <summary>
		/// Path to the started task in response data.
		/// </summary>
		const string RESPONSE_TASK_PATH = "task";

		/// <summary>
		/// Constructor for StartTaskOp.
		/// </summary>
		public StartTaskOp(Task task)
			: base("competitions.StartTask", Data.Obj(
				"task",task.ToMap()))
		{
		}

		/// <summary>
		/// Gets the started task.
		/// </summary>
		/// <value>The result.</value>
		public Task Result { get; private set; }

		/// <summary>
		/// Handle successful responses.
		/// </summary>
		/// <param name="response">Response from the server.</param>
		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			try {
				// The server's copy of the task becomes Result, not the Task passed in. A parse
				// failure fails the op and Result stays null.
				Result = new Task(Data.Get<object>(response, RESPONSE_TASK_PATH));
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
