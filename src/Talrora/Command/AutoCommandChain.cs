/*
 * Runs a command chain without player interaction. Each queued command is taken from the front and
 * its AutoRun is called instead of Start, until the queue is empty and the chain completes. Run
 * starts a new chain and keeps the most recent one in a static field.
 */
namespace Talrora.Command {

    using System.Collections.Generic;
    using System;
    using Talrora.DataModel;
    using Talrora.Managers;

    public class AutoCommandChain : CommandChain
    {
        private static AutoCommandChain currentChain;

        public AutoCommandChain(
            List<object> data, 
            Action<CommandChain> completeCallback
            ) : base(null, string.Empty, string.Empty, data, completeCallback)
        {

        }

        public static AutoCommandChain Run(
            List<object> data, 
            Action<CommandChain> completeCallback)
        {
            currentChain = new AutoCommandChain(data, completeCallback);
            currentChain.Start();

            return currentChain;
        }

        //Called when one of the commands is completed, then triggers the next command in the chain
        protected override void RunNextCommand()
        {
            if (this.Commands.Count == 0)
            {
                this.Complete();
                return;
            }

            // The command is dequeued before AutoRun, so the queue has already moved on when
            // AutoRun completes the command.
            BaseCommand currentCommand = this.Commands.First.Value;
            this.Commands.RemoveFirst();

            currentCommand.AutoRun();

        }
    }

}
