/*
 * Parses dotted version strings into non-negative integer parts and orders them numerically, part
 * by part. Missing trailing parts count as zero, so "1.2" equals "1.2.0". The comparison, equality
 * and operators all follow this rule, and null sorts below any version.
 */
using System;
using System.Collections.Generic;

namespace Talrora.Versioning
{
	/// <summary>
	/// A dotted bundle version ("1.2.10"), compared part by part as numbers; missing parts count as 0.
	/// </summary>
	public class BundleVersion : IComparable<BundleVersion>
	{
		readonly int[] parts;

		BundleVersion(int[] parts)
		{
			this.parts = parts;
		}

		/// <summary>
		/// Parses a version; returns null for an empty or malformed text unless throwOnError is set.
		/// </summary>
		public static BundleVersion Parse(string version, bool throwOnError)
		{
			if (!string.IsNullOrEmpty(version))
			{
				// Trim removes only outer whitespace; an empty part, as in "1..2", fails TryParse
				// and rejects the whole text.
				string[] texts = version.Trim().Split('.');
				List<int> values = new List<int>();
				foreach (string text in texts)
				{
					int value;
					if (!int.TryParse(text, out value) || value < 0)
					{
						values = null;
						break;
					}
					values.Add(value);
				}
				if (values != null)
				{
					return new BundleVersion(values.ToArray());
				}
			}
			if (throwOnError)
			{
				throw new FormatException("Invalid bundle version: '" + version + "'");
			}
			return null;
		}

		public int CompareTo(BundleVersion other)
		{
			if (ReferenceEquals(other, null))
			{
				return 1;
			}
			int count = Math.Max(parts.Length, other.parts.Length);
			for (int i = 0; i < count; i++)
			{
				int a = i < parts.Length ? parts[i] : 0;
				int b = i < other.parts.Length ? other.parts[i] : 0;
				if (a != b)
				{
					return a.CompareTo(b);
				}
			}
			return 0;
		}

		static int Compare(BundleVersion a, BundleVersion b)
		{
			if (ReferenceEquals(a, null))
			{
				// Two nulls are equal, so comparing a null version with null gives true instead of
				// failing.
				return ReferenceEquals(b, null) ? 0 : -1;
			}
			return a.CompareTo(b);
		}

		public static bool operator ==(BundleVersion a, BundleVersion b) { return Compare(a, b) == 0; }
		public static bool operator !=(BundleVersion a, BundleVersion b) { return Compare(a, b) != 0; }
		public static bool operator <(BundleVersion a, BundleVersion b) { return Compare(a, b) < 0; }
		public static bool operator >(BundleVersion a, BundleVersion b) { return Compare(a, b) > 0; }
		public static bool operator <=(BundleVersion a, BundleVersion b) { return Compare(a, b) <= 0; }
		public static bool operator >=(BundleVersion a, BundleVersion b) { return Compare(a, b) >= 0; }

		public override bool Equals(object obj)
		{
			// Any object that is not a BundleVersion becomes null here, and a version always
			// compares above null, so it is never equal.
			return Compare(this, obj as BundleVersion) == 0;
		}

		public override int GetHashCode()
		{
			int length = parts.Length;
			// Trailing zeros are dropped so that 1.2 and 1.2.0, which compare equal, also get the
			// same hash.
			while (length > 0 && parts[length - 1] == 0)
			{
				length--;
			}
			int hash = 17;
			for (int i = 0; i < length; i++)
			{
				hash = hash * 31 + parts[i];
			}
			return hash;
		}

		public override string ToString()
		{
			return string.Join(".", Array.ConvertAll(parts, p => p.ToString()));
		}
	}
}
