/*
 * Converts IMappable objects, arrays of them and string-keyed dictionaries into object maps and
 * arrays, mapping each element through its ToMap. A null input gives null at each level, and null
 * elements become null entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Core.JSON
{
	/// <summary>Writing IMappable objects (single, arrays, dictionaries) and plain dictionaries as data maps.</summary>
	public static class MappableExtensions
	{
		public static IDictionary<string, object> ToMapOrNull(this IMappable mappable)
		{
			return mappable == null ? null : mappable.ToMap();
		}

		public static IDictionary<string, object> ToMapOrNull<T>(this IDictionary<string, T> dictionary)
		{
			// Values are only boxed, not mapped, so an IMappable value stays the object itself
			// rather than its map.
			return dictionary == null ? null : dictionary.ToDictionary(x => x.Key, x => (object)x.Value);
		}

		public static object[] ToMappedArray<T>(this T[] array) where T : IMappable
		{
			return array == null ? null : array.Select(x => (object)x.ToMapOrNull()).ToArray();
		}

		public static IDictionary<string, object> ToMap<T>(this IDictionary<string, T> dictionary) where T : IMappable
		{
			return dictionary == null ? null : dictionary.ToDictionary(x => x.Key, x => (object)x.Value.ToMapOrNull());
		}

		public static IDictionary<string, object> ToListMap<T>(this IDictionary<string, T[]> dictionary) where T : IMappable
		{
			// Each array value becomes an object array of maps, and a null array becomes a null
			// entry.
			return dictionary == null ? null : dictionary.ToDictionary(x => x.Key, x => (object)x.Value.ToMappedArray());
		}
	}
}
