/*
 * Context with no payload whose Applied event replays to handlers that subscribe late.
 */
using System;
namespace Talrora.DataModel
{
    public class EmptyContext : IContext
    {
        private EventHandler applied;
        private bool alreadyApplied;

        public EmptyContext ()
        {
        }

        public event EventHandler Applied
        {
            add
            {
                this.applied += value;

                // A handler added after Apply has run is invoked at once, and again on any later
                // Apply call.
                if (alreadyApplied)
                {
                    value(this, EventArgs.Empty);
                }
            }
            remove
            {
                this.applied -= value;
            }
        }

        public void Apply ()
        {
            // The flag is set before the event is raised, so a handler that subscribes during the
            // event is also called at once.
            alreadyApplied = true;

            if (this.applied != null)
            {
                this.applied(this, EventArgs.Empty);
            }
        }
    }
}
