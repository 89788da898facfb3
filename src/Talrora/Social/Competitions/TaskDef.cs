using UnityEngine;
using System;
using System.Collections.Generic;
using gs;
using gs.data;
using Core;
using Core.JSON;
using Core.Utils;
using Talrora.Managers;

namespace Talrora.Social.Competitions
{
	[Serializable]
	/// <summary>
	/// Definition for a clan leaderboard task.
	/// </summary>
	public class TaskDef : IMappable
	{
		/// <summary>
		/// Number of buckets supported by older client versions.
		/// </summary>
		public const int TURN_IN_BUCKET_COUNT = 3;

		public const string NO_TIME_LIMIT_LOC = "GuildCompetitionComplete_No_Time_Limit";

		/// <summary>
		/// Path to the task definitions.
		/// </summary>
		public const string PATH = "tasks";
		/// <summary>
		/// Path to the task ID in a task definition.
		/// </summary>
		public const string TASK_ID_PATH = "taskid";
		/// <summary>
		/// The task level path.
		/// </summary>
		private const string TASK_LEVEL_KEY = "level";
		/// <summary>
		/// Path to the task difficulty in a task definition.
		/// </summary>
		private const string DIFFICULTY_PATH = "difficulty";
		/// <summary>
		/// Path to the task duration in a task definition.
		/// </summary>
		private const string DURATION_PATH = "duration";
		/// <summary>
		/// Path to the task type in a task definition.
		/// </summary>
		private const string TYPE_PATH = "type";
		/// <summary>
		/// Path to the fill buckets in a task definition.
		/// </summary>
		public const string BUCKETS_PATH = "bucket";
		/// <summary>
		/// Path to the help rewards in a task definition.
		/// </summary>
		public const string HELP_REWARDS_PATH = "helprewards";

		#region Properties

		/// <summary>
		/// The ID of this task.
		/// </summary>
		public string Id { get; private set; }

		/// <summary>
		/// The level for this task.
		/// </summary>
		public int Level { get; private set; }
		/// <summary>
		/// The difficulty of this task.
		/// </summary>
		public TaskDifficulty Difficulty { get; private set; }
		/// <summary>
		/// Duration of this task. If zero, there is no time limit.
		/// </summary>
		/// <value>The duration.</value>
		public TimeSpan Duration { get; private set; }
		/// <summary>
		/// The points received for helping on this task.
		/// </summary>
		/// <value>The help rewards.</value>
		public Dictionary<string, int> HelpRewards { get; private set; }
		/// <summary>
		/// The type of this task.
		/// </summary>
		public TaskType Type { get; private set; }
		/// <summary>
		/// Possible values for the bucket.
		/// </summary>
		public TaskBucketDef Bucket { get; private set; }

		/// <summary>
		/// Gets the number of buckets for this task.
		/// This is hardcoded to maintain compatibility with older versions.
		/// </summary>
		/// <value>The number of buckets.</value>
		public int NumBuckets { get { return Type == TaskType.TurnIn ? TURN_IN_BUCKET_COUNT : 1; } }

		/// <summary>
		/// The constructor and ToMap never read or write this flag. Callers set and clear it.
		/// </summary>
		public bool Dirty { get; set; }

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">Input data.</param>
		public TaskDef (object data)
		{
			// Sanity checks.
			if (data == null)
				throw new ArgumentNullException("data");
			// The shape is checked before any field is read.
			if ((IDictionary<string, object>)Data.As(data) == null)
				throw new ArgumentException("data is not a map", "data");
			
			// Every field except help rewards is required through Data.Get. A missing field
			// throws, and the competition ops catch that and report a failed response.
			Id = Data.Get<string>(data, TASK_ID_PATH);
			Level = Data.Get<int>(data, TASK_LEVEL_KEY);
			// Parsing ignores case. ToMap writes the difficulty in lowercase, so it round-trips.
			Difficulty = Core.EnumUtils.Parse<TaskDifficulty>(Data.Get<string>(data, DIFFICULTY_PATH), true);
			Duration = Core.TimeUtils.FormattedTimeToTimeSpan(Data.Get<string>(data, DURATION_PATH));
			// Help rewards are optional and default to an empty dictionary, so HelpRewards is
			// never null after construction. Values go through Convert.ToInt32, so a long or
			// double is accepted and a fractional value is rounded.
			HelpRewards = Core.GSUtils.OptDictionary<int>(
				data,
				HELP_REWARDS_PATH,
				(object x) => Convert.ToInt32(x),
				new Dictionary<string, int>());
			// Parsing ignores case, so the type name ToMap writes unchanged reads back the same
			// value.
			Type = Core.EnumUtils.Parse<TaskType>(Data.Get<string>(data, TYPE_PATH), true);
			Bucket = new TaskBucketDef(Data.Get<object>(data, BUCKETS_PATH));
		}
		
		/// <summary>
		/// Generates a map representation for a TaskDef (and its data members).
		/// </summary>
		/// <returns>The map.</returns>
		public IDictionary<string, object> ToMap()
		{
			Dictionary<string, object> mapping = Data.Obj();
			Data.Set(mapping, TASK_ID_PATH, Id);
			Data.Set(mapping, TASK_LEVEL_KEY, Level);
			// The difficulty is lowercased here. The constructor's case-insensitive parse accepts
			// it back.
			Data.Set(mapping, DIFFICULTY_PATH, Difficulty.ToString().ToLower());
			// Duration is written with the counterpart of the helper the constructor reads it
			// with, so a zero duration is kept.
			Data.Set(mapping, DURATION_PATH, Core.TimeUtils.TimeSpanToFormattedTime(Duration));
			Data.Set(mapping, HELP_REWARDS_PATH, HelpRewards);
			Data.Set(mapping, TYPE_PATH, Type.ToString());
			Data.Set(mapping, BUCKETS_PATH, Bucket.ToMap());
			return mapping;
		}
	}
}
