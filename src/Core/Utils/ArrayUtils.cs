/*
 * Treats a null array and a zero-length array alike as empty.
 */
namespace Core.Utils
{
    public static class ArrayUtils
    {
        public static bool IsNullOrEmpty<T>(T[] array)
        {
            return array == null || array.Length == 0;
        }
    }
}
