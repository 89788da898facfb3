/*
 * Abstract base for quest and chain commands configured by a string-keyed data dictionary.
 * Subclasses implement Start for interactive play and may override AutoRun, which by default just
 * completes. Complete runs once: it records session state and optional replay tracking under the
 * unique identifier, then invokes the completion callback. The helpers split comma-separated data
 * values and send analytics.
 */
namespace Talrora.Command
{
    using System;
    using System.Collections.Generic;
    using Talrora.Analytics;
    using Talrora.GameStates.World.Actions;
    using Talrora.GameStates.World.Buildings;
    using Talrora.Managers;
    using Talrora.Tracking;

    using Core;

    using gs;
    using gs.data;
    using gs.log;

    public abstract class BaseCommand
    {
        public const string TYPE_KEY = "command";
        public const string CHARACTER_ID_KEY = "character-id";
        public const string BUILDING_ID_KEY = "building-id";
        public const string OBJECT_ID_KEY = "object-id";
        public const string BUILDING_IDS_KEY = "building-ids";
        public const string QUEST_ID_KEY = "quest-id";
        public const string DURATION_KEY = "duration";
        public const string DISTANCE = "distance";
        public const string DIALOG_ID_KEY = "dialog-id";
        public const string DIALOG_ANCHORING_KEY = "dialog-anchoring";
        public const string STATE_KEY = "state";
        public const string OBJECTIDS_KEY = "object-ids";
        /// <summary>
        /// Formatted with the unique identifier, for example "q1_3" gives the session key
        /// "completedcommands.q1_3".
        /// </summary>
        public const string SESSION_TRACKING_BASE = "completedcommands.{0}";

        protected Dictionary<string, object> data;
        protected Action<BaseCommand> completeCallback;
        protected CommandChainExecutionAction action;
        protected string uniqueIdentifier;
        protected string questId;
        protected bool completed;
        protected static gs.log.Logger logger = LoggerFactory.GetLogger<BaseCommand>();

        public Dictionary<string, object> Data { get { return data; } set { data = value; } }
        public CommandChainExecutionAction Action { get { return action; } set { action = value; } }
        public Action<BaseCommand> CompleteCallback { get { return completeCallback; } set { completeCallback = value; } }
        public string UniqueIdentifier { get { return uniqueIdentifier; } set { this.uniqueIdentifier = value; } }
        public string CommandId
        {
            get
            {
                // Dictionary indexing throws if the data has no "command" entry. The `as` cast
                // yields null for a non-string value.
                return this.data[TYPE_KEY] as string;
            }
        }

        public string QuestId { get { return this.questId; } set { this.questId = value; } }
        public string QuestPhase { get; set; }
        public int CommandIndex { get; set; }
        public bool IsReplay
        {
            get
            {
                // A command without an identifier is never a replay. Otherwise it is a replay once
                // ActionTracker has counted the identifier at least once, which Complete does when
                // the data sets "replay".
                if (string.IsNullOrEmpty(this.uniqueIdentifier))
                {
                    return false;
                }
                return ActionTracker.GetTrackCount(this.uniqueIdentifier) > 0;
            }
        }

        public BaseCommand()
        {
        }

        /// <summary>
        /// The default skips all effects and completes immediately, which lets an automatic chain
        /// advance.
        /// </summary>
        public virtual void AutoRun()
        {
            this.Complete();
        }
        public virtual void AutoRunStatePatrol()
        {
        }
        public abstract void Start();

        public virtual void Complete()
        {
            // A second call logs an error and returns without invoking the callback again, so a
            // chain cannot advance twice from one command.
            if (this.completed)
            {
                logger.Error("Quest command for quest: {0} completed multiple times {1}", this.questId, this.uniqueIdentifier);
                return;
            }

            this.completed = true;

            // track the session completion
            if(!string.IsNullOrEmpty(uniqueIdentifier))
            {
                TalroraQuestManager.SetSessionState(string.Format(SESSION_TRACKING_BASE, uniqueIdentifier), 1);

                // Only commands flagged "replay" in their data are counted, and that count is what
                // IsReplay reads later.
                if (this.data.Opt<bool>("replay", false))
                {
                    ActionTracker.Track(uniqueIdentifier, 1);
                }
            }

            if (this.completeCallback != null)
            {
                this.completeCallback(this);
            }
        }

        /**
        * Used to determine if the command should execute when a valid command chain get played.
        */
        public virtual bool ShouldExecute() { return true; }

        public virtual bool ShouldExecutePreviousCommands() { return true; }

        protected string[] SplitParamOnCommas(string dataKey)
        {
            return SplitParams(dataKey, ',');
        }

        /// <summary>
        /// A missing or empty value gives null, not an empty array. The pieces go through
        /// StringUtils.RemoveSpacesFromStrings, so "a, b" splits into "a" and " b" before the
        /// spaces are removed.
        /// </summary>
        protected string[] SplitParams(string dataKey, char delimiter)
        {
            string rawData = this.data.Opt<string>(dataKey, null);

            if (String.IsNullOrEmpty(rawData))
            {
                return null;
            }

            return Core.StringUtils.RemoveSpacesFromStrings(rawData.Split(delimiter));
        }

        public void TrackAnalytics()
        {
            QuestCommandTracking analytics = new QuestCommandTracking(this);
            AnalyticsManager.TrackEvent(analytics);
        }
    }

}
