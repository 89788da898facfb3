using System;
using Core.AsyncTasks;
using Talrora.Utils;

namespace Talrora.AsyncTasks
{
	/// <summary>
	/// Loading step run beside the data load: warms the localisation table that the first world frame reads,
	/// so entering the world does not stall on it. Its caller names no asset to warm.
	/// </summary>
	public class WarmCacheAsyncTask : AsyncTask
	{
		public WarmCacheAsyncTask() : base(null)
		{
		}

		public override void StartTask()
		{
			// the first lookup reads the localisation table
			LocalizationUtils.Has("ok");
			Complete();
		}

		public override void StopTask()
		{
			throw new InvalidOperationException("Cannot stop a WarmCacheAsyncTask");
		}
	}
}
