using System.Collections;

namespace Core
{
    public static class HashUtils
    {
        // basically, calling Hash("key1", value1, "key2", value2, ...)
        // generates a Hashtable that looks like this:
        // { 'key1':value1, 'key2':value2, ... }
        // Yes, it's just a glorified way to make a Hashtable literal;
        // but, C#'s Hashtable implementation doesn't support constructing
        // a Hashtable with a collection initializer.
        public static Hashtable Hash(params object[] args)
        {
            // we need even number of args to make key/value pairs
            Hashtable hashtable = new Hashtable(args.Length / 2);

            // An odd count returns null rather than a partly filled table.
            if (args.Length % 2 != 0)
            {
                return null;
            }
            else
            {
                for (int i = 0; i < args.Length - 1; i += 2)
                {
                    // Hashtable.Add throws on a duplicate or null key.
                    hashtable.Add(args[i], args[i + 1]);
                }
            }

            return hashtable;
        }
    }
}
