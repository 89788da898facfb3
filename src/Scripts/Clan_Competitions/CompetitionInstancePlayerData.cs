/*
 * Holds one player's share of a competition: points, the ids of completed and aborted tasks, and
 * the task currently started. The constructor fills absent keys with 0 or empty arrays, and ToMap
 * writes back only values that differ from those defaults.
 */
using Core.JSON;
using Core.Utils;
using Core;
using gs.data;
using gs;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Talrora.Social.Competitions
{
    public class CompetitionInstancePlayerData : IMappable
    {
        private const string POINTS_PATH            = "points";
        private const string COMPLETED_TASKS_PATH   = "completedtasks";
        private const string ABORTED_TASKS_PATH     = "abortedtasks";
        private const string STARTED_TASK_PATH      = "startedtask";


        public int Points { get; private set; }
        public string[] CompletedTasks { get; private set; }
        public string[] AbortedTasks { get; private set; }
        public Task StartedTask { get; set; }

        public bool Dirty { get; set; }



        public CompetitionInstancePlayerData(object data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }


            if(Data.As(data) as IDictionary<string, object> == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }


            // An absent points key reads as 0, the same value ToMap leaves out.
            Points = Data.Opt(data, POINTS_PATH, 0);
            CompletedTasks = GSUtils.OptArray(data, COMPLETED_TASKS_PATH, x => (string)x, new string[0]);
            AbortedTasks = GSUtils.OptArray(data, ABORTED_TASKS_PATH, x => (string)x, new string[0]);
            // StartedTask has a public setter, unlike the other values, so callers can replace the
            // started task after loading.
            StartedTask = GSUtils.Opt(data, STARTED_TASK_PATH, x => new Task(x));
        }

        public IDictionary<string, object> ToMap()
        {
            var mapRoot = Data.Obj();

            GSUtils.Set(mapRoot, POINTS_PATH, Points, 0.Equals);
            // The string arrays are copied into object arrays before they are stored, and an empty
            // array is left out, matching the empty default used on read.
            GSUtils.Set(mapRoot, COMPLETED_TASKS_PATH, CompletedTasks.ToArray<object>(), ArrayUtils.IsNullOrEmpty);
            GSUtils.Set(mapRoot, ABORTED_TASKS_PATH, AbortedTasks.ToArray<object>(), ArrayUtils.IsNullOrEmpty);
            // ToMapOrNull turns a missing task into null, which the IsNull predicate keeps out of
            // the map.
            GSUtils.Set(mapRoot, STARTED_TASK_PATH, StartedTask.ToMapOrNull(), ObjectUtils.IsNull);

            return mapRoot;
        }
    }
}
