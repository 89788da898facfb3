/*
 * Generic min/max pair with value equality and a containment test that works in either direction.
 * Equality compares both bounds with CompareTo, and the == and != operators delegate to Equals.
 * IsWithin uses a supplied or default comparer to test a value against both bounds, with
 * inclusivity chosen separately for each.
 */
namespace Core.Types
{
    public struct Range<T> : System.IEquatable<Range<T>> where T : System.IComparable
    {
        /// <summary>
        /// Both parameters are marked optional, so callers may omit them and get default values of
        /// T.
        /// </summary>
        public Range([System.Runtime.InteropServices.Optional] T min, [System.Runtime.InteropServices.Optional] T max)
            : this()
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }
        public T Max { get; set; }

        public bool Equals(Range<T> other)
        {
            return (Min.CompareTo(other.Min) == 0) && (Max.CompareTo(other.Max) == 0);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is Range<T>)) return false;

            return Equals((Range<T>)obj);
        }

        public override int GetHashCode()
        {
            // Min's hash is shifted left 16 bits and OR'd with Max's, so swapping Min and Max
            // usually changes the hash.
            return Min.GetHashCode() << 16 | Max.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1},{2})", base.ToString(), Min, Max);
        }

        public bool IsWithin(T value, bool minInclusive = true, bool maxInclusive = true, System.Collections.Generic.IComparer<T> comparer = null)
        {
            comparer = comparer ?? System.Collections.Generic.Comparer<T>.Default;

            // When Min is greater than Max the range is treated as reversed: Range(10, 0) contains
            // 5 because 5 <= 10 and 5 >= 0. The inclusivity flags still apply to Min and Max
            // respectively.
            return comparer.Compare(Min, Max) <= 0
                       ? GreaterThan(value, Min, minInclusive, comparer) && LessThan(value, Max, maxInclusive, comparer)
                       : LessThan(value, Min, minInclusive, comparer) && GreaterThan(value, Max, maxInclusive, comparer);
        }

        private bool GreaterThan(T left, T right, bool inclusive, System.Collections.Generic.IComparer<T> comparer)
        {
            return inclusive ? comparer.Compare(left, right) >= 0 : comparer.Compare(left, right) > 0;
        }

        private bool LessThan(T left, T right, bool inclusive, System.Collections.Generic.IComparer<T> comparer)
        {
            return inclusive ? comparer.Compare(left, right) <= 0 : comparer.Compare(left, right) < 0;
        }

        public static bool operator ==(Range<T> left, Range<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Range<T> left, Range<T> right)
        {
            return !left.Equals(right);
        }
    }
}
