using UnityEngine;
using gs;
using gs.data;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// Request help from fellow clan members on a task.
	/// </summary>
	public class RequestHelpOp : CompetitionOp
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RequestHelpOp"/> class.
		/// </summary>
		/// <param name="taskId">Task identifier.</param>
		public RequestHelpOp(string taskId, int bucketIndex)
			: base("competitions.RequestTaskHelp", Data.Obj("taskid", taskId, "bucketindex", bucketIndex))
		{

		}
	}
}
