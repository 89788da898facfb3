using System;

namespace Talrora.DataModel
{
	/// <summary>
	/// A change already made to the data, applied (shown) later: Apply raises Applied.
	/// </summary>
	public interface IContext
	{
		event EventHandler Applied;

		void Apply();
	}
}
