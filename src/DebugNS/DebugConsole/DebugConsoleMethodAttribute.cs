using System;
using System.Linq;

namespace Talrora.DebugConsole
{
	/// <summary>
	/// Debug Action attribute, that can be added to methods to use as a generic debug callback mechanism.
	/// Methods with this attribute can be called from anywhere, as long as it has a unique name.
	/// </summary>
	public class DebugConsoleMethodAttribute : Attribute
	{
		/// <summary>
		/// The name of the debug method, all debug methods must have a unique name.
		/// </summary>
		public string DebugConsoleMethod;

		/// <summary>
		/// Debug Action attribute, that can be added to methods to use as a generic debug callback mechanism.
		/// Methods with this attribute can be called from anywhere, as long as it has a unique name.
		/// </summary>
		/// <param name="debugConsoleMethod">The name of the debug method, all debug methods must have a unique name.</param>
		public DebugConsoleMethodAttribute(string debugConsoleMethod)
		{
			// OnAction matches this name by exact, case-sensitive comparison and runs every public
			// static method carrying it, so a repeated name runs all of them.
			DebugConsoleMethod = debugConsoleMethod;
		}
	}
}
