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
    }
}
