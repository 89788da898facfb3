/*
 * Strips space characters from one string or from each string of an array, passing null through as
 * null.
 */
namespace Core
{
    public static class StringUtils
    {
        public static string RemoveSpacesFromString(string value)
        {
            // Only the space character is removed; tabs and other whitespace stay.
            return value != null ? value.Replace(" ", string.Empty) : null;
        }

        public static string[] RemoveSpacesFromStrings(string[] values)
        {
            if (values == null)
            {
                return null;
            }

            string[] result = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = RemoveSpacesFromString(values[i]);
            }

            return result;
        }
    }
}
