// Stand-in for the maker's gs game-services SDK (gs.data): dot-path helpers over the
// Dictionary<string,object> / List<object> trees that config and state are made of.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace gs.data
{
	/// <summary>Raised when a path is missing or a value can't be read as the type asked for.</summary>
	public class DataError : gs.APIError
	{
		public string Path { get; private set; }

		public DataError(string message, string path) : base(message + " (path: " + path + ")")
		{
			Path = path;
		}
	}

	public static class Data
	{
		private static readonly char[] Dot = { '.' };

		#region Paths
		private static string[] Split(string path)
		{
			return string.IsNullOrEmpty(path) ? new string[0] : path.Split(Dot);
		}

		private static bool TryStep(object node, string key, out object child)
		{
			child = null;
			var map = node as IDictionary<string, object>;
			if (map != null)
			{
				return map.TryGetValue(key, out child);
			}
			var plain = node as IDictionary;
			if (plain != null)
			{
				if (!plain.Contains(key)) return false;
				child = plain[key];
				return true;
			}
			var list = node as IList;
			int index;
			if (list != null && int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
			{
				if (index < 0 || index >= list.Count) return false;
				child = list[index];
				return true;
			}
			return false;
		}

		/// <summary>Finds the value at a dot path; false when the object is null or a step is missing.</summary>
		public static bool TryFind(object obj, string path, out object value)
		{
			value = obj;
			if (obj == null) return false;
			foreach (var key in Split(path))
			{
				if (value == null || !TryStep(value, key, out value)) { value = null; return false; }
			}
			return true;
		}
		#endregion

		#region Reading
		public static T Get<T>(object obj, string path)
		{
			object raw;
			if (!TryFind(obj, path, out raw) || raw == null) return default(T);
			T result;
			if (!TryConvert(raw, out result))
			{
				throw new DataError("Value of type " + raw.GetType().Name + " can't be read as " + typeof(T).Name, path);
			}
			return result;
		}

		public static T Opt<T>(object obj, string path, T defaultValue = default(T))
		{
			object raw;
			T result;
			if (!TryFind(obj, path, out raw) || raw == null || !TryConvert(raw, out result)) return defaultValue;
			return result;
		}

		public static bool Has(object obj, string path)
		{
			object raw;
			return TryFind(obj, path, out raw);
		}

		public static bool Has<T>(object obj, string path)
		{
			object raw;
			T result;
			return TryFind(obj, path, out raw) && raw != null && TryConvert(raw, out result);
		}

		/// <summary>Get, or Set the default and return it when the path is missing.</summary>
		public static T GetOSD<T>(object obj, string path, T defaultValue)
		{
			object raw;
			T result;
			if (TryFind(obj, path, out raw) && raw != null && TryConvert(raw, out result)) return result;
			Set(obj, path, defaultValue);
			return defaultValue;
		}

		/// <summary>The object as a map, or null.</summary>
		public static IDictionary<string, object> As(object obj)
		{
			var map = obj as IDictionary<string, object>;
			if (map != null || obj == null) return map;
			var plain = obj as IDictionary;
			if (plain == null) return null;
			var copy = new Dictionary<string, object>();
			foreach (DictionaryEntry e in plain) copy[Convert.ToString(e.Key, CultureInfo.InvariantCulture)] = e.Value;
			return copy;
		}
		#endregion

		#region Writing
		public static void Set<T>(object obj, string path, T value)
		{
			if (obj == null) throw new DataError("Can't set on a null object", path);
			var keys = Split(path);
			if (keys.Length == 0) throw new DataError("Can't set an empty path", path);
			object node = obj;
			for (int i = 0; i < keys.Length - 1; i++)
			{
				object child;
				if (!TryStep(node, keys[i], out child) || child == null || !(child is IDictionary<string, object> || child is IList || child is IDictionary))
				{
					child = new Dictionary<string, object>();
					Put(node, keys[i], child, path);
				}
				node = child;
			}
			Put(node, keys[keys.Length - 1], value, path);
		}

		private static void Put(object node, string key, object value, string path)
		{
			var map = node as IDictionary<string, object>;
			if (map != null) { map[key] = value; return; }
			var plain = node as IDictionary;
			if (plain != null) { plain[key] = value; return; }
			var list = node as IList;
			int index;
			if (list != null && int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index >= 0)
			{
				if (index < list.Count) list[index] = value;
				else if (index == list.Count) list.Add(value);
				else throw new DataError("List index out of range", path);
				return;
			}
			throw new DataError("Can't set a key on a " + node.GetType().Name, path);
		}

		/// <summary>Removes the value at the path; a missing path is not an error.</summary>
		public static bool Del(object obj, string path)
		{
			var keys = Split(path);
			if (obj == null || keys.Length == 0) return false;
			object parent;
			if (!TryFind(obj, string.Join(".", keys, 0, keys.Length - 1), out parent) || parent == null) return false;
			string last = keys[keys.Length - 1];
			var map = parent as IDictionary<string, object>;
			if (map != null) return map.Remove(last);
			var plain = parent as IDictionary;
			if (plain != null && plain.Contains(last)) { plain.Remove(last); return true; }
			var list = parent as IList;
			int index;
			if (list != null && int.TryParse(last, out index) && index >= 0 && index < list.Count) { list.RemoveAt(index); return true; }
			return false;
		}
		#endregion

		#region Building
		/// <summary>A new map from key, value pairs.</summary>
		public static Dictionary<string, object> Obj(params object[] keysAndValues)
		{
			var map = new Dictionary<string, object>();
			if (keysAndValues == null) return map;
			if (keysAndValues.Length % 2 != 0) throw new ArgumentException("Obj needs key, value pairs");
			for (int i = 0; i < keysAndValues.Length; i += 2)
			{
				map[Convert.ToString(keysAndValues[i], CultureInfo.InvariantCulture)] = keysAndValues[i + 1];
			}
			return map;
		}

		/// <summary>A new list of the items.</summary>
		public static List<object> Arr(params object[] items)
		{
			return items == null ? new List<object>() : new List<object>(items);
		}

		/// <summary>A deep copy of maps and lists; other values are shared.</summary>
		public static T Clone<T>(T obj)
		{
			return (T)CloneValue(obj);
		}

		private static object CloneValue(object value)
		{
			var map = value as IDictionary<string, object>;
			if (map != null)
			{
				var copy = new Dictionary<string, object>(map.Count);
				foreach (var pair in map) copy[pair.Key] = CloneValue(pair.Value);
				return copy;
			}
			if (value is string || value == null) return value;
			var list = value as IList;
			if (list != null && !(value is Array && value.GetType().GetElementType().IsValueType))
			{
				var copy = new List<object>(list.Count);
				foreach (var item in list) copy.Add(CloneValue(item));
				if (value is Array)
				{
					var arr = Array.CreateInstance(value.GetType().GetElementType(), copy.Count);
					for (int i = 0; i < copy.Count; i++) arr.SetValue(copy[i], i);
					return arr;
				}
				return copy;
			}
			return value;
		}
		#endregion

		#region Conversion
		public static bool TryConvert<T>(object raw, out T result)
		{
			object converted;
			if (TryConvert(raw, typeof(T), out converted))
			{
				result = (T)converted;
				return true;
			}
			result = default(T);
			return false;
		}

		/// <summary>Converts numbers between int, long, uint, float and double (and to bool/string/enum),
		/// and collections element by element.</summary>
		public static bool TryConvert(object raw, Type type, out object result)
		{
			result = null;
			if (raw == null)
			{
				return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
			}
			if (type.IsInstanceOfType(raw)) { result = raw; return true; }
			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null) type = underlying;
			try
			{
				if (type.IsEnum)
				{
					var text = raw as string;
					if (text != null)
					{
						if (!Enum.IsDefined(type, text))
						{
							foreach (var name in Enum.GetNames(type))
							{
								if (string.Equals(name, text, StringComparison.OrdinalIgnoreCase)) { text = name; break; }
							}
						}
						result = Enum.Parse(type, text);
						return true;
					}
					if (IsNumber(raw)) { result = Enum.ToObject(type, Convert.ToInt64(raw, CultureInfo.InvariantCulture)); return true; }
					return false;
				}
				if (type == typeof(string))
				{
					if (raw is IConvertible && !(raw is IDictionary) && !(raw is IList))
					{
						result = raw is bool ? ((bool)raw ? "true" : "false") : Convert.ToString(raw, CultureInfo.InvariantCulture);
						return true;
					}
					return false;
				}
				if (type == typeof(bool))
				{
					if (IsNumber(raw)) { result = Convert.ToDouble(raw, CultureInfo.InvariantCulture) != 0; return true; }
					bool b;
					if (raw is string && bool.TryParse((string)raw, out b)) { result = b; return true; }
					return false;
				}
				if (type.IsPrimitive || type == typeof(decimal))
				{
					if (IsNumber(raw) || raw is bool || raw is Enum)
					{
						if (raw is Enum) raw = Convert.ToInt64(raw, CultureInfo.InvariantCulture);
						if ((raw is double || raw is float || raw is decimal) && IsIntegral(type))
						{
							raw = Math.Truncate(Convert.ToDecimal(raw, CultureInfo.InvariantCulture));
						}
						result = Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
						return true;
					}
					var s = raw as string;
					double d;
					if (s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					{
						result = Convert.ChangeType(IsIntegral(type) ? Math.Truncate(d) : d, type, CultureInfo.InvariantCulture);
						return true;
					}
					return false;
				}
				return TryConvertCollection(raw, type, out result);
			}
			catch (Exception)
			{
				result = null;
				return false;
			}
		}

		private static bool IsIntegral(Type t)
		{
			return t == typeof(int) || t == typeof(long) || t == typeof(uint) || t == typeof(ulong) || t == typeof(short)
				|| t == typeof(ushort) || t == typeof(byte) || t == typeof(sbyte);
		}

		public static bool IsNumber(object v)
		{
			return v is int || v is long || v is double || v is float || v is uint || v is ulong || v is short
				|| v is ushort || v is byte || v is sbyte || v is decimal;
		}

		private static bool TryConvertCollection(object raw, Type type, out object result)
		{
			result = null;
			if (type.IsArray)
			{
				var items = raw as IList;
				if (items == null) return false;
				var elementType = type.GetElementType();
				var arr = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					object item;
					if (!TryConvert(items[i], elementType, out item)) return false;
					arr.SetValue(item, i);
				}
				result = arr;
				return true;
			}
			if (!type.IsGenericType) return false;
			var definition = type.GetGenericTypeDefinition();
			var args = type.GetGenericArguments();
			if (args.Length == 1 && (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>)
				|| definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>)))
			{
				var items = raw as IList;
				if (items == null) return false;
				var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args[0]));
				foreach (var entry in items)
				{
					object item;
					if (!TryConvert(entry, args[0], out item)) return false;
					list.Add(item);
				}
				result = list;
				return true;
			}
			if (args.Length == 2 && args[0] == typeof(string) && (definition == typeof(Dictionary<,>) || definition == typeof(IDictionary<,>)))
			{
				var source = As(raw);
				if (source == null) return false;
				var map = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
				foreach (var pair in source)
				{
					object item;
					if (!TryConvert(pair.Value, args[1], out item)) return false;
					map[pair.Key] = item;
				}
				result = map;
				return true;
			}
			return false;
		}
		#endregion
	}

	/// <summary>The extension forms of the Data helpers (obj.Get&lt;T&gt;(path), ...).</summary>
	public static class DataExtensions
	{
		public static T Get<T>(this object obj, string path) { return Data.Get<T>(obj, path); }
		public static T Opt<T>(this object obj, string path, T defaultValue = default(T)) { return Data.Opt(obj, path, defaultValue); }
		public static bool Has(this object obj, string path) { return Data.Has(obj, path); }
		public static bool Has<T>(this object obj, string path) { return Data.Has<T>(obj, path); }
		public static void Set<T>(this object obj, string path, T value) { Data.Set(obj, path, value); }
		public static bool Del(this object obj, string path) { return Data.Del(obj, path); }
		public static T GetOSD<T>(this object obj, string path, T defaultValue) { return Data.GetOSD(obj, path, defaultValue); }
		public static string Stringify(this object obj) { return JSON.Stringify(obj); }
	}
}
