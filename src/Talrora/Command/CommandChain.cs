namespace Talrora.Command
{
    using System;
    using System.Collections.Generic;
    using Talrora.GameStates.World.Actions;

    using gs;

    /// <summary>
    /// Runs the commands of a quest phase one after the other. Each entry of the chain's data is a dictionary whose
    /// "command" is a CommandFactory key and whose other keys are the command's data. A command's unique identifier
    /// is "questid.phase.index", under which it is tracked once completed (see BaseCommand.Complete).
    /// </summary>
    public class CommandChain
    {
        protected static gs.log.Logger logger = LoggerFactory.GetLogger<CommandChain>();

        private readonly LinkedList<BaseCommand> commands = new LinkedList<BaseCommand>();
        private readonly Action<CommandChain> completeCallback;
        private readonly HashSet<BaseCommand> completedCommands = new HashSet<BaseCommand>();
        private BaseCommand currentCommand;
        private bool completed;

        public string QuestId { get; private set; }
        public string QuestPhase { get; private set; }
        public BaseCommand CurrentCommand { get { return currentCommand; } }

        /// <summary>The commands still to run, first to last.</summary>
        protected LinkedList<BaseCommand> Commands { get { return commands; } }

        public CommandChain(CommandChainExecutionAction action, string questId, string questPhase, List<object> data, Action<CommandChain> completeCallback)
        {
            QuestId = questId;
            QuestPhase = questPhase;
            this.completeCallback = completeCallback;

            for (int i = 0; data != null && i < data.Count; i++)
            {
                Dictionary<string, object> commandData = data[i] as Dictionary<string, object>;
                string commandType = gs.data.Data.Opt(commandData, BaseCommand.TYPE_KEY, (string)null);
                if (string.IsNullOrEmpty(commandType))
                {
                    logger.Error("Quest {0} phase {1}: command {2} has no '{3}'", questId, questPhase, i, BaseCommand.TYPE_KEY);
                    continue;
                }

                string uniqueIdentifier = string.IsNullOrEmpty(questId) ? null : string.Format("{0}.{1}.{2}", questId, questPhase, i);
                BaseCommand command = CommandFactory.Create(commandType, uniqueIdentifier, commandData, action, OnCommandComplete);
                if (command == null)
                {
                    continue;
                }

                command.QuestId = questId;
                command.QuestPhase = questPhase;
                command.CommandIndex = i;
                commands.AddLast(command);
            }
        }

        public void Start()
        {
            SkipCommandsNotToReplay();
            RunNextCommand();
        }

        /// <summary>Starts the next command that should execute, or completes the chain when none is left.</summary>
        protected virtual void RunNextCommand()
        {
            while (commands.Count > 0)
            {
                currentCommand = commands.First.Value;
                commands.RemoveFirst();

                if (!currentCommand.ShouldExecute())
                {
                    logger.Info("Quest {0}: skipping command {1}", QuestId, currentCommand.CommandId);
                    continue;
                }

                currentCommand.Start();
                return;
            }

            currentCommand = null;
            Complete();
        }

        public void Complete()
        {
            if (completed)
            {
                return;
            }

            completed = true;
            if (completeCallback != null)
            {
                completeCallback(this);
            }
        }

        /// <summary>
        /// When the chain was played before (one of its commands is a replay), the commands before the last one that
        /// says its previous commands should not execute again are dropped.
        /// </summary>
        private void SkipCommandsNotToReplay()
        {
            bool isReplay = false;
            foreach (BaseCommand command in commands)
            {
                isReplay |= command.IsReplay;
            }

            if (!isReplay)
            {
                return;
            }

            for (LinkedListNode<BaseCommand> node = commands.Last; node != null; node = node.Previous)
            {
                if (!node.Value.ShouldExecutePreviousCommands())
                {
                    while (commands.First != node)
                    {
                        commands.RemoveFirst();
                    }
                    return;
                }
            }
        }

        private void OnCommandComplete(BaseCommand command)
        {
            if (completed || !completedCommands.Add(command))
            {
                logger.Warn("Quest {0}: command {1} reported its completion again", QuestId, command.CommandId);
                return;
            }

            command.TrackAnalytics();
            RunNextCommand();
        }
    }
}
