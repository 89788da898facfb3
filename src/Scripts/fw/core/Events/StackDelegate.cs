/*
 * Keeps a stack of event handlers, and each Invoke reaches only the most recently registered
 * handler still present; both generic flavors share registration and disposal through
 * StackDelegateBase. Registering A then B sends events to B, and unregistering B sends them to A
 * again.
 */
using System;
using System.Collections.Generic;

namespace Core.Events
{
	public class StackDelegate<T> : StackDelegateBase<EventHandler<T>> where T : EventArgs
	{
		public void Invoke(object sender, T e)
		{
			if (Top != null)
				Top(sender, e);
		}
	}

	public class StackDelegate : StackDelegateBase<EventHandler>
	{
		public void Invoke(object sender, EventArgs e)
		{
			if (Top != null)
				Top(sender, e);
		}
	}

	public class StackDelegateBase<T> : IDisposable where T : class
	{
		private readonly List<T> _handlers = new List<T>();

		protected T Top { get { return _handlers.Count > 0 ? _handlers[_handlers.Count - 1] : default(T); } }

		public void Dispose()
		{
			this._handlers.Clear();
		}

		public void Register(T handler)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			this._handlers.Add(handler);
		}

		public void Unregister(T handler)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			this._handlers.Remove(handler);
		}
	}
}
