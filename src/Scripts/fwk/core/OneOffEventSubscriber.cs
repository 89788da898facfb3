using System;
using UnityEngine;
using Core;

namespace Core {
    // This event listener provides the ability to wait for a particular event on demand
    // and execute a callback when it occurs.
    //
    // To wait for an event, call GlobalEventDispatcher.Subscribe passing in an instance of this class.
    // The event data will be passed to the 'eventDataMatcher' function. If this function
    // returns true, the event data will be passed to the callback and the event listener
    // will be removed.

	public class OneOffEventSubscriber : IEventHandler
    {
		private Action<string, object> callback;
        private Func<object, bool> eventDataMatcher;

        public OneOffEventSubscriber(Action<string, object> callback, Func<object, bool> eventDataMatcher = null)
        {
			this.callback = callback;
            this.eventDataMatcher = eventDataMatcher;
		}

        // Creates an instance of OneOffEventSubscriber and registers it with the global event dispatcher.
        // This is a convenience method that makes it easy to wait on events in a one-liner.
        public static OneOffEventSubscriber Create(string eventType, Action<string, object> callback, Func<object, bool> eventDataMatcher = null)
        {
            OneOffEventSubscriber subscriber = new OneOffEventSubscriber(callback, eventDataMatcher);
            // Purgeable, so PurgeEventHandlers without forcePurgeAll drops a subscriber that is
            // still waiting.
            GlobalEventDispatcher.Subscribe(eventType, subscriber, purgeable: true);
            return subscriber;
        }

		/// <summary>
		/// Only the event type that fired is unsubscribed, so an instance registered for several
		/// types keeps listening to the others.
		/// </summary>
		public void HandleEvent(string eventType, object eventData)
        {
            // A null matcher accepts the first event of the type. A rejected event leaves the
            // subscriber in place.
            if (this.eventDataMatcher == null || this.eventDataMatcher(eventData))
            {
                this.callback(eventType, eventData);
                // The callback runs first, so if it throws the subscriber stays registered.
                // Unsubscribing inside HandleEvent works because DispatchEvent iterates a copy of
                // the list.
                GlobalEventDispatcher.Unsubscribe(eventType, this);
            }
		}
	}
}
