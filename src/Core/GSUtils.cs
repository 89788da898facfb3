/*
 * Extension methods that read and write typed values at string paths in loosely typed data through
 * gs.data's Data.Has, Get, Opt, Set and Del. The Opt methods check Has first and fall back to a
 * default. GetTypedList, GetTypedDictionary and GetIntDictionary turn a null result into a
 * DataError holding the object as compact JSON. The typed-collection writers copy into object
 * collections before Data.Set.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using gs.data;

namespace Core
{
    public static class GSUtils
    {
        public static TResult Opt<TSource, TResult>(
                this object obj,
                string path,
                Func<TSource, TResult> selector,
                TResult defaultValue = default(TResult))
        {
            // The selector runs only when Data.Has reports the path for TSource; otherwise
            // defaultValue is returned without calling it.
            return Data.Has<TSource>(obj, path)
                    ? selector(Data.Get<TSource>(obj, path))
                    : defaultValue;
        }
        public static TResult Opt<TResult>(
                this object obj,
                string path,
                Func<object, TResult> selector,
                TResult defaultValue = default(TResult))
        {
            // Forwards with object as the source type, leaving any conversion to the selector.
            return Opt<object, TResult>(obj, path, selector, defaultValue);
        }

        public static TResult Get<TSource, TResult>(
                this object obj,
                string path,
                Func<TSource, TResult> selector)
        {
            return selector(Data.Get<TSource>(obj, path));
        }
        public static TResult Get<TResult>(
                this object obj,
                string path,
                Func<object, TResult> selector)
        {
            return Get<object, TResult>(obj, path, selector);
        }

        public static List<T> GetTypedList<T>(this object obj, string path)
        {
            var list = Data.Get<List<object>>(obj, path)
                    ?? throw new DataError($"Missing property: j={gs.data.JSON.Stringify(obj, Newtonsoft.Json.Formatting.None)}", path);

            var result = new List<T>();

            for (int index = 0; index < list.Count; index++)
            {
                // An unboxing cast: a stored element must already be a T, so a boxed long won't
                // cast to int and throws InvalidCastException.
                result.Add((T)list[index]);
            }

            return result;
        }

        public static List<T> GetTypedListDefault<T>(this object obj, string path, List<T> defaultList)
        {
            var list = Data.Opt<List<object>>(obj, path, new List<object>());

            // A missing path and a present but empty list both return defaultList.
            if (list.Count == 0)
                return defaultList;

            var result = new List<T>();

            for (int index = 0; index < list.Count; index++)
            {
                result.Add((T)list[index]);
            }

            return result;
        }
        public static T[] ToArray<T>(this object obj, Func<object, T> selector)
        {
            // obj must implement IList<object>, or the cast throws.
            return ((IList<object>)obj).Select(selector).ToArray();
        }
        public static T[] GetArray<T>(this object obj, string path, Func<object, T> selector)
        {
            return Data.Get<IList<object>>(obj, path).ToArray(selector);
        }
        public static T[] OptArray<T>(this object obj, string path, Func<object, T> selector, T[] defaultValue = null)
        {
            // Null is the default when the path holds no IList<object>.
            return Data.Has<IList<object>>(obj, path)
                    ? obj.GetArray(path, selector)
                    : defaultValue;
        }
        public static void SetTypedList<T>(this object obj, string path, List<T> value)
        {
            // A null value writes nothing and leaves any existing entry at path untouched.
            if (value == null)
                return;

            // Copied into a List<object> so the stored list has the shape GetTypedList reads back.
            var _value = new List<object>();

            for (int index = 0; index < value.Count; index++)
                _value.Add(value[index]);

            Data.Set<List<object>>(obj, path, _value);
        }

        public static Dictionary<string, T> GetTypedDictionary<T>(this object obj, string path)
        {
            var dict = Data.Get<Dictionary<string, object>>(obj, path)
                    ?? throw new DataError($"Missing property: j={gs.data.JSON.Stringify(obj, Newtonsoft.Json.Formatting.None)}", path);

            var result = new Dictionary<string, T>();

            foreach (var pair in dict)
                result.Add(pair.Key, (T)pair.Value);

            return result;
        }
        public static Dictionary<string, int> GetIntDictionary(this object obj, string path)
        {
            var dict = Data.Get<Dictionary<string, object>>(obj, path)
                    ?? throw new DataError($"Missing property: j={gs.data.JSON.Stringify(obj, Newtonsoft.Json.Formatting.None)}", path);

            var result = new Dictionary<string, int>();

            // Convert.ToInt32 accepts any numeric type, so a stored 3L or 3.0 both become 3, where
            // GetTypedDictionary's cast would throw.
            foreach (var pair in dict)
                result.Add(pair.Key, Convert.ToInt32(pair.Value));

            return result;
        }
        public static Dictionary<string, T> OptDictionary<T>(
                this object obj,
                string path,
                Func<object, T> selector,
                Dictionary<string, T> defaultValue = null)
        {
            // Has is checked for IDictionary<string, object>, then every value goes through the
            // selector into a new dictionary.
            return Data.Has<IDictionary<string, object>>(obj, path)
                    ? Data.Get<IDictionary<string, object>>(obj, path).ToDictionary(
                        kvp => kvp.Key,
                        kvp => selector(kvp.Value)
                    )
                    : defaultValue;
        }
        public static void SetTypedDictionary<T>(this object obj, string path, Dictionary<string, T> value)
        {
            if (value == null)
                return;

            var _value = new Dictionary<string, object>();

            foreach (var pair in value)
                _value.Add(pair.Key, pair.Value);

            Data.Set<Dictionary<string, object>>(obj, path, _value);
        }

        public static bool Set<T>(this object obj, string path, T value, Func<T,bool> omitCondition)
        {
            // Returns whether the value was written; for example obj.Set("count", 0, v => v == 0)
            // deletes "count" and returns false.
            if (omitCondition(value))
            {
                Data.Del(obj, path);
                return false;
            }

            Data.Set(obj, path, value);
            return true;
        }
    }
}
