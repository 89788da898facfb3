using System.Collections.Generic;

namespace Core
{
	public static class DictionaryExtensions
	{
		/// <summary>Sets every pair of <paramref name="pairs"/> in the dictionary (a later pair wins).</summary>
		public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
		{
			if (pairs == null)
			{
				return;
			}
			foreach (KeyValuePair<TKey, TValue> pair in pairs)
			{
				dictionary[pair.Key] = pair.Value;
			}
		}
	}
}
