/*
 * Null tests, an array index lookup that returns -1 for a null array, and ChangeType, which turns
 * loosely typed values into a requested type.
 */
using System;
using System.Globalization;

namespace Core
{
    public static class ObjectUtils
    {
        public static int IndexOf<T>(T[] array, T item)
        {
            return array != null ? Array.IndexOf(array, item) : -1;
        }

        public static bool IsNull(object obj)
        {
            return obj == null;
        }

        public static bool IsNotNull(object obj)
        {
            return obj != null;
        }

        /// <summary>Converts a loosely typed value (e.g. a number read from JSON as long or double) to <typeparamref name="T"/>.</summary>
        public static T ChangeType<T>(object value)
        {
            if (value is T)
            {
                return (T)value;
            }

            Type target = typeof(T);
            if (target.IsEnum)
            {
                // Enum names parse case-insensitively, and numeric text such as "2" also resolves.
                return (T)Enum.Parse(target, value.ToString(), true);
            }

            // Nullable targets convert to their underlying type. For example, long 5 becomes int
            // 5, and double 2.7 becomes int 3 because Convert rounds.
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(target) ?? target, CultureInfo.InvariantCulture);
        }
    }
}
