/*
 * Shows that StackDelegate sends each Invoke only to the most recently registered handler, and
 * that unregistering that handler passes later events back to the one below it.
 */
using System;
using System.Collections.Generic;
using Core.Events;
using Xunit;

namespace Talrora.Tests.Framework
{
	public class StackDelegateTests
	{
		[Fact]
		public void OnlyTheTopHandlerGetsTheEventUntilItUnregisters()
		{
			var calls = new List<string>();
			var stack = new StackDelegate();
			EventHandler bottom = (s, e) => calls.Add("bottom");
			EventHandler top = (s, e) => calls.Add("top");
			stack.Register(bottom);
			stack.Register(top);

			stack.Invoke(this, EventArgs.Empty);
			stack.Unregister(top);
			stack.Invoke(this, EventArgs.Empty);

			Assert.Equal(new[] { "top", "bottom" }, calls);
		}
	}
}
