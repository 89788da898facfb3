/*
 * State names for the task content panel: task selection, cooldown, all tasks complete, bonus and
 * regular tasks with and without turn-in, competition ended and opted out. Selection and both
 * regular task kinds also have a Final variant beside the plain state.
 */
using Talrora.UI;
using Talrora.Utils;
using Talrora.Social.Competitions;

namespace Talrora.Social
{
    public class TaskContentStates
    {
        public const string SELECT_TASK = "SelectTask";
        public const string SELECT_TASK_FINAL = "SelectTaskFinal";
        public const string COOLDOWN = "Cooldown";
        public const string TASKS_COMPLETE = "TasksComplete";
        public const string BONUS_NON_TURN_IN_TASK = "BonusNonTurnInTask";
        public const string BONUS_TURN_IN_TASK = "BonusTurnInTask";
        public const string NON_TURN_IN_TASK = "NonTurnInTask";
        public const string NON_TURN_IN_TASK_FINAL = "NonTurnInTaskFinal";
        public const string TURN_IN_TASK = "TurnInTask";
        public const string TURN_IN_TASK_FINAL = "TurnInTaskFinal";
        public const string COMPETITION_ENDED = "CompetitionEnded";
        public const string OPTED_OUT = "OptedOut";
    }
}
