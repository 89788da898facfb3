using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using gs.data;
using Talrora.Managers;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// Reports a task as done; the server works out the points unless they are given.
	/// </summary>
	public class CompleteTaskOp : CompetitionOp
	{
			/// <summary>
			/// The constructor for complete task op. Points are optional. 
			/// If points are not specified the default points for the task will apply.
			/// </summary>
			/// <param name="taskId">Task id.</param>
			/// <param name="points">Points.</param>
			public CompleteTaskOp(string taskId, int points = -1) : base("competitions.CompleteTask", CreateParams(taskId, points))
			{

			}

			/// <summary>
			/// Creates the parameters.
			/// </summary>
			/// <returns>The parameters.</returns>
			/// <param name="taskId">Task identifier.</param>
			/// <param name="points">Points.</param>
			private static IDictionary<string, object> CreateParams(string taskId, int points)
			{
				Dictionary<string, object> requestParams = Data.Obj("taskid", taskId);
				// Any negative value, including the default -1, leaves out the key so the task's
				// default points apply. Zero is a real value and is sent.
				if(points >= 0)
					Data.Set(requestParams, "points", points);
				return requestParams;
			}
	}
}
