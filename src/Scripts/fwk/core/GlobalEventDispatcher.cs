using System;
using System.Collections.Generic;

using UnityEngine;

namespace Core {

	/// <summary>
	/// Global event dispatcher, which is for 
	/// dispatching events across the entire application
	/// </summary>
	public class GlobalEventDispatcher : MonoBehaviour {
		
		/// <summary>
		///  The event handlers, which consists of data members used
		///  to store events.
		/// </summary>
		private static Dictionary<string, List<IEventHandler>> eventHandlers = new Dictionary<string, List<IEventHandler>>();
		/// <summary>
		/// Holds handlers, not (type, handler) pairs. A handler marked non-purgeable for one event
		/// type survives purges for every type it is subscribed to.
		/// </summary>
		private static HashSet<IEventHandler> nonPurgeableEventHandlers = new HashSet<IEventHandler>();
	
		/// <summary>
		/// Subscribe the specified eventType and eventHandler.
		/// </summary>
		/// <param name="eventType">Event type.</param>
		/// <param name="eventHandler">Event handler.</param>
		public static void Subscribe(string eventType, IEventHandler eventHandler, bool purgeable = true) {
			if(string.IsNullOrEmpty(eventType)) {
				throw new System.ArgumentException("eventType cannot be empty");
			}
			if(eventHandler == null) {
				throw new System.ArgumentNullException("eventHandler cannot be null");
			}
			if(eventHandlers.ContainsKey(eventType)) {
				if(eventHandlers[eventType].Contains(eventHandler)) {
					// The same handler may subscribe to several event types, but only once per
					// type.
					throw new System.ArgumentException("eventHandler registering for event multiple times");
				}
			} else {
				eventHandlers.Add(eventType, new List<IEventHandler>());
			}
			
			eventHandlers[eventType].Add(eventHandler);

			// Subscribing later with purgeable true does not clear an earlier non-purgeable mark.
			if (!purgeable && !nonPurgeableEventHandlers.Contains(eventHandler))
			{
				nonPurgeableEventHandlers.Add(eventHandler);
			}
		}
	
		/// <summary>
		/// Unsubscribe the specified eventHandler from the specified eventType.
		/// </summary>
		/// <param name="eventType">Event type.</param>
		/// <param name="eventHandler">Event handler.</param>
		public static void Unsubscribe(string eventType, IEventHandler eventHandler) {
			// Unknown types and handlers are ignored; a null eventType throws from ContainsKey.
			if(eventHandlers.ContainsKey(eventType)) {
				eventHandlers[eventType].Remove(eventHandler);
				if(eventHandlers[eventType].Count == 0) {
					eventHandlers.Remove(eventType);
				}
				// Clears the non-purgeable mark for all types, not only this one.
				nonPurgeableEventHandlers.Remove(eventHandler);
			}
		}
	
		/// <summary>
		/// Dispatchs the event.
		/// </summary>
		/// <param name="eventType">Event type.</param>
		/// <param name="eventData">Event data.</param>
		public static void DispatchEvent(string eventType, object eventData) {
			// An event type with no subscribers is a no-op.
			if(eventHandlers.ContainsKey(eventType)) {
				// copy into new list in case of IEventHandler is unsubscribed within its HandleEvent callback
				List<IEventHandler> handlers = new List<IEventHandler>(eventHandlers[eventType]);
				// Handlers added during dispatch wait for the next event, and a handler removed
				// mid-dispatch still gets this one. An exception from a handler skips the rest.
				foreach(IEventHandler eventHandler in handlers) {
					eventHandler.HandleEvent(eventType, eventData);
				}
			}
		}
	
		/// <summary>
		/// Removes all purgeable event handlers, or every handler when forcePurgeAll is set.
		/// </summary>
		/// <param name="forcePurgeAll">Also remove non-purgeable handlers.</param>
		public static void PurgeEventHandlers(bool forcePurgeAll = false)
		{
			if (forcePurgeAll)
			{
				// clear everything
				eventHandlers.Clear();
				nonPurgeableEventHandlers.Clear();
			}
			else
			{
				// Empty keys are collected first because the dictionary cannot be changed while it
				// is being enumerated.
				List<string> emptyCategories = new List<string>();
				foreach (KeyValuePair<string, List<IEventHandler>> entry in eventHandlers)
				{
					// remove purgeable handlers
					entry.Value.RemoveAll(handler => !nonPurgeableEventHandlers.Contains(handler));
										
					if (entry.Value.Count == 0)
					{
						// add category to empty list
						emptyCategories.Add(entry.Key);
					}
				}

				foreach (string category in emptyCategories)
				{
					// remove all the empty categories
					eventHandlers.Remove(category);
				}
			}
		}

		public static void DumpEventHandlers()
		{
			List<string> eventHandlerNames = new List<string>();
			foreach (KeyValuePair<string, List<IEventHandler>> entry in eventHandlers)
			{
				eventHandlerNames.Clear();
				entry.Value.ForEach(handler => eventHandlerNames.Add(handler.GetType().Name));
				// One line per event type, for example "Loaded: Foo, Bar".
				Debug.Log(string.Format("{0}: {1}", entry.Key, string.Join(", ", eventHandlerNames.ToArray()) + "\n"));
			}
		}
	}

}
