using System;
using System.Collections.Generic;
using gs.data;

namespace Talrora.DataModel
{
	/// <summary>
	/// Reads and writes typed lists kept at a path of a data tree.
	/// </summary>
	public static class IListDataExtensions
	{
		/// <summary>
		/// The list at data.path with each entry made by selector; empty when missing.
		/// </summary>
		public static IList<T> Deserialize<T>(object data, string path, Func<object, T> selector)
		{
			List<T> result = new List<T>();
			IList<object> list = data != null ? Data.Opt<IList<object>>(data, path, null) : null;
			if (list != null)
			{
				foreach (object entry in list)
				{
					result.Add(selector(entry));
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the list at data.path, each entry made by selector; a null list deletes the path.
		/// </summary>
		public static void Serialize<T>(this IList<T> value, object data, string path, Func<T, object> selector)
		{
			if (value == null)
			{
				Data.Del(data, path);
				return;
			}
			List<object> list = new List<object>(value.Count);
			foreach (T entry in value)
			{
				list.Add(selector(entry));
			}
			Data.Set(data, path, list);
		}
	}
}
