/*
 * Dictionary helpers: an emptiness test that treats null as empty, and ObjOpt, which builds a
 * string-keyed dictionary while dropping entries flagged to be left out.
 */
using System;
using System.Collections.Generic;

namespace Core.Utils
{
    public static class DictionaryUtils
    {
        public static bool IsNullOrEmpty<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            return dictionary == null || dictionary.Count == 0;
        }

        /// <summary>
        /// Builds a dictionary from triples (key, value, omit): the pair is left out when omit is true.
        /// </summary>
        public static Dictionary<string, object> ObjOpt(params object[] keyValueOmitTriples)
        {
            if (keyValueOmitTriples.Length % 3 != 0)
            {
                throw new ArgumentException("ObjOpt expects (key, value, omit) triples", "keyValueOmitTriples");
            }

            Dictionary<string, object> result = new Dictionary<string, object>();
            for (int i = 0; i < keyValueOmitTriples.Length; i += 3)
            {
                // Each key must be a string and each omit flag a bool, or the casts throw. For
                // example, ("a", 1, false, "b", 2, true) gives {a: 1}, and a repeated key keeps
                // the later value.
                if (!(bool)keyValueOmitTriples[i + 2])
                {
                    result[(string)keyValueOmitTriples[i]] = keyValueOmitTriples[i + 1];
                }
            }

            return result;
        }
    }
}
