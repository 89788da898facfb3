/*
 * Compares two values written as strings under an operator string, choosing numeric, boolean or
 * ordinal string comparison from a type name, and wraps a Comparison delegate as a Comparer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Core
{
    public static class ComparisonUtils
    {
        public static Comparer<T> Create<T>(Comparison<T> comparison)
        {
            return Comparer<T>.Create(comparison);
        }

        /// <summary>
        /// Compares two values written as strings with the operator (==, !=, &lt;, &lt;=, &gt;, &gt;=), as numbers when
        /// <paramref name="valueType"/> names a numeric type (see TypeUtils), as booleans for bool, else as strings.
        /// </summary>
        public static bool CompareValues(string left, string comparisonOp, string right, string valueType)
        {
            // A type name that TypeUtils.GetType resolves to null falls back to string comparison.
            Type type = TypeUtils.GetType(valueType) ?? typeof(string);
            int result;

            if (type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(double))
            {
                double a, b;
                // Both sides are parsed with the invariant culture, so "1.5" is read but "1,5"
                // fails. A failed parse returns false for every operator, "!=" included, before
                // the operator is looked at.
                if (!double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out a) ||
                    !double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                {
                    return false;
                }
                result = a.CompareTo(b);
            }
            else if (type == typeof(bool))
            {
                bool a, b;
                if (!bool.TryParse(left, out a) || !bool.TryParse(right, out b))
                {
                    return false;
                }
                result = a.CompareTo(b);
            }
            else
            {
                // Ordinal comparison goes by character codes, so "10" < "9" holds, because '1'
                // sorts before '9'.
                result = string.CompareOrdinal(left, right);
            }

            switch (comparisonOp)
            {
                case "==": return result == 0;
                case "!=": return result != 0;
                case "<": return result < 0;
                case "<=": return result <= 0;
                case ">": return result > 0;
                case ">=": return result >= 0;
                // Only parsed values reach the switch, so an unknown operator throws only when
                // both sides parsed.
                default: throw new ArgumentException("Unknown comparison operator: " + comparisonOp, "comparisonOp");
            }
        }
    }
}
