using System.Collections.Generic;

namespace Core
{
    public static class ListUtils
    {
        /// <summary>Adds the item unless the list holds it already; true when added.</summary>
        public static bool AddUnique<T>(List<T> list, T item)
        {
            if (list.Contains(item))
            {
                return false;
            }

            list.Add(item);
            return true;
        }

        /// <summary>Adds each item the list does not hold yet.</summary>
        public static void AddUniqueRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                AddUnique(list, item);
            }
        }

        /// <summary>A new list holding the array's items (an empty one for a null array).</summary>
        public static List<T> ToNewList<T>(this T[] array)
        {
            return array == null ? new List<T>() : new List<T>(array);
        }
    }
}
