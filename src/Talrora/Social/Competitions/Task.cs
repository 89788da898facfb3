using System;
using System.Collections.Generic;
using System.IO;
using Core;
using Core.Utils;
using Core.JSON;
using gs.data;
using Talrora.Managers;
using Talrora.Utils;

namespace Talrora.Social.Competitions
{
	[Serializable]
	/// <summary>
	/// Container for arbitrary competition tasks.
	/// </summary>
	public class Task : IMappable
	{
		/// <summary>
		/// Path to the task ID in task data.
		/// </summary>
		public const string ID_PATH = "id";
		/// <summary>
		/// Path to the definition ID in task data.
		/// </summary>
		public const string DEF_ID_PATH = "defid";
		/// <summary>
		/// Path to the timestamp when the task was started.
		/// </summary>
		public const string STARTED_TS_PATH = "startedts";
		/// <summary>
		/// Path to the bucket states of the task.
		/// </summary>
		public const string BUCKET_STATE_PATH = "bucketstate";
		/// <summary>
		/// Path to the help bucket for the task.
		/// </summary>
		public const string HELP_BUCKET_PATH = "helpbucket";

		#region Properties

		/// <summary>
		/// Gets the task ID.
		/// </summary>
		/// <value>The task ID.</value>
		public string Id { get; private set; }
		
		/// <summary>
		/// Gets the definition ID for this task.
		/// </summary>
		/// <returns>The definition ID.</returns>
		public string DefId { get; private set; }
		
		/// <summary>
		/// The definition for this task.
		/// </summary>
		/// <value>The definition.</value>
		public TaskDef Def { get { return ClanDataManager.GetTaskDef(DefId); } }
		
		/// <summary>
		/// Gets the started date.
		/// </summary>
		/// <returns>The started date.</returns>
		public DateTime StartedTs { get; private set; }
		
		/// <summary>
		/// Gets the bucket states.
		/// </summary>
		/// <returns>The bucket states.</returns>
		public TaskBucket[] BucketStates { get; private set; }

		/// <summary>
		/// Which bucket the player is donating to for help.
		/// </summary>
		/// <value>The help bucket.</value>
		public int HelpBucket { get; private set; }

		public bool Dirty { get; set; }

		public int TotalSize 
		{
			get
			{
				int sum = 0;
				// A bucket read without a size holds -1 and is summed as -1. With no buckets the
				// total is 0.
				foreach (TaskBucket bucket in BucketStates)
					sum += bucket.Size;
				return sum;
			}
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of a defined task.
		/// </summary>
		/// <param name="data">Map of data provided by server.</param>
		public Task(object data)
		{
			// Sanity checks.
			if (data == null)
				throw new ArgumentNullException("data");
			if ((IDictionary<string, object>)Data.As(data) == null)
				throw new ArgumentException("data is not a map", "data");

			// Id and StartedTs are optional; a task built locally from a defId has neither.
			Id = Data.Opt<string>(data, ID_PATH);
			// DefId is required. Def looks the definition up in ClanDataManager on every access.
			DefId = Data.Get<string>(data, DEF_ID_PATH);
			StartedTs = GSUtils.Opt<long,DateTime>(data, STARTED_TS_PATH, DateUtils.FromTimestampMS, default(DateTime));
			// A missing bucket state gives an empty array, not null, so TotalSize and ToMap can
			// iterate it.
			BucketStates = GSUtils.OptArray<TaskBucket>(data, BUCKET_STATE_PATH, (object x) => new TaskBucket(x), new TaskBucket[0]);
			// -1 means the player is not donating to any bucket; ToMap leaves that value out.
			HelpBucket = Data.Opt<int>(data, HELP_BUCKET_PATH, -1);
		}

		/// <summary>
		/// Initializes a new instance of a locally-generated task.
		/// </summary>
		public Task(string defId)
		{
			DefId = defId;
			var def = Def;
			// Random.Range with ints excludes its maximum, hence the +1. Min 10 and max 20 gives
			// 10 to 20 inclusive.
			int pool = UnityEngine.Random.Range(Def.Bucket.MinAmount, def.Bucket.MaxAmount + 1);
			// Just in case our pool is zero.
			if (pool == 0)
				pool = 1;
            BucketStates = new TaskBucket[Def.NumBuckets];
            // Handle single bucket tasks.
			if (BucketStates.Length == 1)
			{
				BucketStates[0] = new TaskBucket(pool);
			}
			// Otherwise equally divide the pool among multiple buckets.
			else
			{
				// The pool is raised to the next multiple of the bucket count so every bucket gets
				// the same size. Pool 10 over 3 buckets becomes 12, 4 each. The total can exceed
				// the roll by up to NumBuckets - 1.
				for ( ; pool % Def.NumBuckets != 0 ; ++pool) ;
				int poolPerBucket = pool / Def.NumBuckets;
            	for (int i = 0; i < BucketStates.Length; ++i)
					BucketStates[i] = new TaskBucket(poolPerBucket);
			}
        }

		/// <summary>
		/// Generates a dictionary map version of a task.
		/// </summary>
		/// <returns>Map version.</returns>
		public IDictionary<string,object> ToMap()
		{
			Dictionary<string,object> ret = Data.Obj();
			// Empty or null IDs are left out rather than written as empty strings.
			GSUtils.Set(ret, ID_PATH, Id, String.IsNullOrEmpty);
			GSUtils.Set(ret, DEF_ID_PATH, DefId, String.IsNullOrEmpty);
			
			// Start time is optional.
			if (StartedTs != default(DateTime))
				Data.Set(ret, STARTED_TS_PATH, DateUtils.ToTimestampMS(StartedTs));
			
			// Bucket states are optional.
			GSUtils.Set(ret, BUCKET_STATE_PATH, BucketStates.ToMappedArray(), ArrayUtils.IsNullOrEmpty);
			
			// -1 is left out, matching the constructor's default, so "not helping" round-trips.
			GSUtils.Set(ret, HELP_BUCKET_PATH, HelpBucket, (-1).Equals);
			
			return ret;
		}
	}
}
