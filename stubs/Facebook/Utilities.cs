// Stand-in for the Facebook SDK for Unity (Facebook.Unity.Utilities): typed lookups in parsed JSON dictionaries.
using System.Collections;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class Utilities
	{
		/// <summary>Gets the value under the key as a <typeparamref name="T"/>; true when it is there and of that
		/// type. A parsed JSON list (of objects) is read into a typed list when all its items fit.</summary>
		public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
		{
			value = default(T);
			object found;
			if (dictionary == null || key == null || !dictionary.TryGetValue(key, out found) || found == null)
			{
				return false;
			}
			if (found is T)
			{
				value = (T)found;
				return true;
			}
			IList list = found as IList;
			if (list != null && typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(List<>))
			{
				System.Type itemType = typeof(T).GetGenericArguments()[0];
				IList typed = (IList)System.Activator.CreateInstance(typeof(T));
				foreach (object item in list)
				{
					if (item != null && !itemType.IsInstanceOfType(item))
					{
						return false;
					}
					typed.Add(item);
				}
				value = (T)typed;
				return true;
			}
			return false;
		}
	}
}
