using System;
using System.Collections.Generic;
using Core.Types;
using gs.data;

namespace Talrora.DataModel
{
	/// <summary>
	/// Reads and writes typed maps (and ranges) kept at a path of a data tree.
	/// </summary>
	public static class IDictionaryDataExtensions
	{
		public const string MIN_KEY = "min";
		public const string MAX_KEY = "max";

		/// <summary>
		/// The map at data.path with each value made by selector; empty when missing.
		/// </summary>
		public static IDictionary<string, T> Deserialize<T>(this object data, string path, Func<object, T> selector)
		{
			Dictionary<string, T> result = new Dictionary<string, T>();
			IDictionary<string, object> map = data != null ? Data.Opt<IDictionary<string, object>>(data, path, null) : null;
			if (map != null)
			{
				foreach (KeyValuePair<string, object> entry in map)
				{
					result.Add(entry.Key, selector(entry.Value));
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the map at data.path, each value made by selector; a null or empty map deletes the path.
		/// </summary>
		public static void Serialize<T>(this IDictionary<string, T> value, object data, string path, Func<T, object> selector)
		{
			if (value == null || value.Count == 0)
			{
				Data.Del(data, path);
				return;
			}
			Dictionary<string, object> map = Data.Obj();
			foreach (KeyValuePair<string, T> entry in value)
			{
				map[entry.Key] = selector(entry.Value);
			}
			Data.Set(data, path, map);
		}

		/// <summary>
		/// The range {min, max} at data.path, or defaultValue when missing.
		/// </summary>
		public static Range<T> Deserialize<T>(this object data, string path, Range<T> defaultValue) where T : IComparable
		{
			if (data == null || !Data.Has(data, path))
			{
				return defaultValue;
			}
			return new Range<T>(Data.Opt<T>(data, path + "." + MIN_KEY, defaultValue.Min), Data.Opt<T>(data, path + "." + MAX_KEY, defaultValue.Max));
		}

		/// <summary>
		/// Writes the range at data.path; the default range deletes the path.
		/// </summary>
		public static void Serialize<T>(this Range<T> value, object data, string path, Range<T> defaultValue) where T : IComparable
		{
			if (value == defaultValue)
			{
				Data.Del(data, path);
				return;
			}
			Data.Set(data, path, Data.Obj(MIN_KEY, value.Min, MAX_KEY, value.Max));
		}
	}
}
