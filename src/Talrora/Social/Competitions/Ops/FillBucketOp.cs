using Core;
using Core.Utils;
using gs.data;

namespace Talrora.Social.Competitions.Ops
{
	/// <summary>
	/// NamedAsyncOpTask for filling a task bucket with points.
	/// </summary>
	public class FillBucketOp : CompetitionOp
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FillBucketOp"/> class.
		/// </summary>
		/// <param name="taskId">Task identifier.</param>
		/// <param name="bucketIndex">Bucket index.</param>
		/// <param name="playerId">Player ID. If null, it is assumed to be the local player.</param>
		public FillBucketOp(
			string taskId,
			int bucketIndex,
			string playerId = null)
			: base("competitions.FillBucket", DictionaryUtils.ObjOpt(
				"taskid", taskId, false,
				"bucketindex", bucketIndex, false,
				"playerid", playerId, playerId == null))
		{

		}
	}
}
