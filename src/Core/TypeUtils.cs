/*
 * Maps type names as written in data to Type objects and back. The six short aliases are checked
 * first; anything else goes to Type.GetType, which returns null for a name it cannot resolve.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>Type names as stored in data ("int", "float", "bool", "string", ... or full type names) and back.</summary>
    public static class TypeUtils
    {
        private static readonly Dictionary<string, Type> Aliases = new Dictionary<string, Type>
        {
            { "int", typeof(int) },
            { "long", typeof(long) },
            { "float", typeof(float) },
            { "double", typeof(double) },
            { "bool", typeof(bool) },
            { "string", typeof(string) }
        };

        public static Type GetType(string typeString)
        {
            if (string.IsNullOrEmpty(typeString))
            {
                return null;
            }

            Type type;
            // Alias lookup ignores case, so "Int" and "INT" both give typeof(int); other names
            // keep their case.
            if (Aliases.TryGetValue(typeString.ToLowerInvariant(), out type))
            {
                return type;
            }

            return Type.GetType(typeString);
        }

        public static string GetTypeString(Type type)
        {
            if (type == null)
            {
                return string.Empty;
            }

            // Looks the alias table up in reverse, so typeof(float) gives "float" and round-trips
            // through GetType; any other type gives its full name.
            foreach (KeyValuePair<string, Type> alias in Aliases)
            {
                if (alias.Value == type)
                {
                    return alias.Key;
                }
            }

            return type.FullName;
        }
    }
}
