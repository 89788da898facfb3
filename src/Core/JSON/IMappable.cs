using System.Collections.Generic;

namespace Core.JSON
{
	/// <summary>
	/// An object that writes itself as a data map (Dictionary of string to object) for state or messages.
	/// </summary>
	public interface IMappable
	{
		IDictionary<string, object> ToMap();
	}
}
