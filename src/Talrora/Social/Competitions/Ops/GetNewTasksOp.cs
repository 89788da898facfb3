using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using Core;
using Core.Utils;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// NamedAsyncOpTask for querying available tasks by level.
	/// </summary>
	public class GetNewTasksOp : CompetitionOp
	{
		/// <summary>
		/// Response path to the list of task data.
		/// </summary>
		const string RESPONSE_TASKS_PATH = "tasks";

		/// <summary>
		/// Initializes a new instance of the <see cref="GetNewTasksOp"/> class.
		/// </summary>
		/// <param name="level">Level of tasks to search for.</param>
		/// <param name="difficulties">Difficulties of tasks to search for.</param>
		public GetNewTasksOp(int level, IEnumerable<TaskDifficulty> difficulties)
			: base("competitions.GetNewTasks", Data.Obj(
				"level", level,
				"difficulties", difficulties.Select(x => x.ToString()).ToArray()))
		{
		}

		/// <summary>
		/// Result of the task query.
		/// </summary>
		/// <value>The results.</value>
		public TaskDef[] Results { get; private set; }

		/// <summary>
		/// Handle successful responses.
		/// </summary>
		/// <param name="response">Response from the server.</param>
		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			try {
				// One task definition that fails to parse fails the whole op. No partial list is
				// kept and Results stays null.
				Results = GSUtils.GetArray(response, RESPONSE_TASKS_PATH, (object x) => new TaskDef(x));
			} catch (Exception e) {
				OnFailedResponse(new APIError(e.Message));
				return;
			}
			// This is reached only after every task parsed. CompetitionOp then handles any
			// returned clan and calls GS.Api.Update.
			base.OnSuccessfulResponse(response);
		}
	}
}
