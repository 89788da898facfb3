using UnityEngine;
using gs;
using gs.data;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// NamedAsyncOpTask for aborting a current task
	/// </summary>
	public class AbortTaskOp : CompetitionOp
	{
		/// <summary>
		/// Constructor for AbortTaskOp.
		/// </summary>
		/// <param name="taskId">Task ID for requested instance.</param>
		public AbortTaskOp(string taskId)
			: base("competitions.AbortTask",Data.Obj("taskid", taskId))
		{
		}
	}
}
