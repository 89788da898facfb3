// Stands in for the game's server (the maker's gs game server): the clan search of the game's server
// takes N1QL WHERE conditions over the clan document d (and ordering terms); this evaluates the part of
// N1QL those conditions use: paths, literals, [arrays], = == != <> < <= > >=, LIKE, BETWEEN, IS [NOT]
// MISSING/NULL, AND OR NOT, ||, ANY/EVERY ... IN ... SATISFIES ... END and the functions lower, upper,
// OBJECT_LENGTH, poly_length, OBJECT_NAMES, ARRAY_CONTAINS, ARRAY_LENGTH and meta().id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using gs.data;

namespace gs.server
{
	public class N1qlFilter
	{
		private static readonly object Missing = new object();
		private readonly List<string> tokens = new List<string>();
		private readonly Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private readonly string text;
		private int pos;

		public N1qlFilter(string text)
		{
			this.text = text ?? string.Empty;
			Tokenize();
		}

		/// <summary>Evaluates the expression for a document (named d; meta().id is "clan:" + its id).</summary>
		public object Evaluate(IDictionary<string, object> doc, string metaId)
		{
			vars.Clear();
			vars["d"] = doc;
			vars["$meta"] = Data.Obj("id", metaId);
			pos = 0;
			object v = Or();
			if (pos < tokens.Count) throw new ServerError("Unexpected '{0}' in filter: {1}", tokens[pos], text);
			return v;
		}

		public bool Matches(IDictionary<string, object> doc, string metaId)
		{
			return Truthy(Evaluate(doc, metaId));
		}

		#region Tokens
		private void Tokenize()
		{
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (char.IsWhiteSpace(c)) { i++; continue; }
				if (c == '\'' || c == '"')
				{
					var sb = new StringBuilder("'");
					i++;
					while (i < text.Length && text[i] != c)
					{
						if (text[i] == '\\' && i + 1 < text.Length) i++;
						sb.Append(text[i++]);
					}
					i++;
					tokens.Add(sb.ToString());
					continue;
				}
				if (char.IsDigit(c))
				{
					int s = i;
					while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
					tokens.Add(text.Substring(s, i - s));
					continue;
				}
				if (char.IsLetter(c) || c == '_' || c == '$')
				{
					int s = i;
					while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '$')) i++;
					tokens.Add(text.Substring(s, i - s));
					continue;
				}
				string two = i + 1 < text.Length ? text.Substring(i, 2) : null;
				if (two == "==" || two == "!=" || two == "<>" || two == "<=" || two == ">=" || two == "||") { tokens.Add(two); i += 2; continue; }
				tokens.Add(c.ToString());
				i++;
			}
		}

		private string Peek { get { return pos < tokens.Count ? tokens[pos] : null; } }

		private bool Accept(string token)
		{
			if (Peek != null && string.Equals(Peek, token, StringComparison.OrdinalIgnoreCase)) { pos++; return true; }
			return false;
		}

		private void Expect(string token)
		{
			if (!Accept(token)) throw new ServerError("Expected '{0}' in filter: {1}", token, text);
		}
		#endregion

		#region Grammar
		/// <summary>
		/// AND, OR and NOT reduce every operand to true or false through Truthy, so MISSING and
		/// NULL act as false. N1QL keeps them as MISSING or NULL, so NOT (d.x = 1) on a document
		/// without x matches here but does not in N1QL.
		/// </summary>
		private object Or()
		{
			object v = And();
			while (Accept("OR")) { object r = And(); v = Truthy(v) || Truthy(r); }
			return v;
		}

		private object And()
		{
			object v = Not();
			while (Accept("AND")) { object r = Not(); v = Truthy(v) && Truthy(r); }
			return v;
		}

		private object Not()
		{
			if (Accept("NOT")) return !Truthy(Not());
			return Comparison();
		}

		private object Comparison()
		{
			object left = Concat();
			if (Accept("=") || Accept("==")) return Same(left, Concat());
			if (Accept("!=") || Accept("<>")) return !Same(left, Concat());
			if (Accept("<=")) return Order(left, Concat()) <= 0;
			if (Accept(">=")) return Order(left, Concat()) >= 0;
			if (Accept("<")) return Order(left, Concat()) < 0;
			if (Accept(">")) return Order(left, Concat()) > 0;
			bool negate = Accept("NOT");
			if (Accept("LIKE")) return negate ^ Like(left, Concat());
			if (Accept("IN")) return negate ^ AsList(Concat()).Any(x => Same(left, x));
			if (Accept("BETWEEN"))
			{
				object low = Concat();
				Expect("AND");
				object high = Concat();
				return negate ^ (Order(left, low) >= 0 && Order(left, high) <= 0);
			}
			if (negate) throw new ServerError("Unexpected NOT in filter: {0}", text);
			if (Accept("IS"))
			{
				bool not = Accept("NOT");
				bool result = Accept("MISSING") ? left == Missing : Accept("NULL") ? left == null : Fail<bool>();
				return not ^ result;
			}
			return left;
		}

		/// <summary>
		/// || turns numbers into text and MISSING or NULL into an empty string, so 'a' || 1 gives
		/// "a1"; N1QL gives NULL when an operand is not a string.
		/// </summary>
		private object Concat()
		{
			object v = Additive();
			while (Accept("||")) v = Text(v) + Text(Additive());
			return v;
		}

		private object Additive()
		{
			object v = Unary();
			while (true)
			{
				if (Accept("+")) v = Number(v) + Number(Unary());
				else if (Accept("-")) v = Number(v) - Number(Unary());
				else return v;
			}
		}

		private object Unary()
		{
			if (Accept("-")) return -Number(Unary());
			object v = Primary();
			while (true)
			{
				if (Accept(".")) v = Field(v, Next());
				else if (Peek == "[" && v is IList == false && v is IDictionary<string, object>)
				{
					pos++;
					v = Field(v, Text(Or()));
					Expect("]");
				}
				else return v;
			}
		}

		private object Primary()
		{
			string t = Next();
			if (t == "(") { object v = Or(); Expect(")"); return v; }
			if (t == "[")
			{
				var list = new List<object>();
				if (!Accept("]"))
				{
					do { list.Add(Or()); } while (Accept(","));
					Expect("]");
				}
				return list;
			}
			if (t.StartsWith("'")) return t.Substring(1);
			if (char.IsDigit(t[0])) return double.Parse(t, CultureInfo.InvariantCulture);
			switch (t.ToUpperInvariant())
			{
				case "TRUE": return true;
				case "FALSE": return false;
				case "NULL": return null;
				case "MISSING": return Missing;
				case "ANY":
				case "SOME":
				case "EVERY":
					return Quantified(t.ToUpperInvariant() == "EVERY");
			}
			if (Accept("("))
			{
				var args = new List<object>();
				if (!Accept(")"))
				{
					do { args.Add(Or()); } while (Accept(","));
					Expect(")");
				}
				return Call(t, args);
			}
			object value;
			return vars.TryGetValue(t, out value) ? value : Missing;
		}

		private object Quantified(bool every)
		{
			string name = Next();
			Expect("IN");
			var items = AsList(Concat());
			Expect("SATISFIES");
			int start = pos, end = -1;
			bool result = every;
			object saved;
			bool had = vars.TryGetValue(name, out saved);
			foreach (var item in items)
			{
				pos = start;
				vars[name] = item;
				bool ok = Truthy(Or());
				end = pos;
				if (every && !ok) { result = false; }
				if (!every && ok) { result = true; }
			}
			if (end < 0) { SkipTo("END"); } else pos = end;
			Expect("END");
			if (had) vars[name] = saved; else vars.Remove(name);
			return result;
		}

		private void SkipTo(string keyword)
		{
			int depth = 0;
			while (Peek != null)
			{
				string t = Peek.ToUpperInvariant();
				if (t == "ANY" || t == "EVERY" || t == "SOME") depth++;
				if (t == keyword) { if (depth == 0) return; depth--; }
				pos++;
			}
		}

		private object Call(string name, List<object> args)
		{
			object a = args.Count > 0 ? args[0] : Missing;
			switch (name.ToLowerInvariant())
			{
				case "lower": return a is string ? ((string)a).ToLowerInvariant() : a;
				case "upper": return a is string ? ((string)a).ToUpperInvariant() : a;
				case "meta": return vars["$meta"];
				// All three names share one case, so a string gives its length and an array its
				// count under any of them; in N1QL, OBJECT_LENGTH and ARRAY_LENGTH give NULL for a
				// value that is not an object or an array.
				case "object_length":
				case "poly_length":
				case "array_length":
					var map = a as IDictionary<string, object>;
					if (map != null) return (double)map.Count;
					if (a is string) return (double)((string)a).Length;
					return a is IList ? (double)((IList)a).Count : (object)null;
				case "object_names":
					var names = a as IDictionary<string, object>;
					return names == null ? null : names.Keys.Cast<object>().ToList();
				case "array_contains":
					return AsList(a).Any(x => Same(x, args.Count > 1 ? args[1] : null));
			}
			throw new ServerError("Unknown function {0} in filter: {1}", name, text);
		}
		#endregion

		#region Values
		private string Next()
		{
			if (Peek == null) throw new ServerError("Unexpected end of filter: {0}", text);
			return tokens[pos++];
		}

		private T Fail<T>()
		{
			throw new ServerError("Unexpected '{0}' in filter: {1}", Peek, text);
		}

		private static object Field(object v, string key)
		{
			object child;
			return Data.TryFind(v, key, out child) ? child : Missing;
		}

		private static IList<object> AsList(object v)
		{
			var list = v as IList;
			return list == null ? new List<object>() : list.Cast<object>().ToList();
		}

		public static bool Truthy(object v)
		{
			if (v == null || v == Missing) return false;
			if (v is bool) return (bool)v;
			if (Data.IsNumber(v)) return Convert.ToDouble(v) != 0;
			if (v is string) return ((string)v).Length > 0;
			return true;
		}

		private static double Number(object v)
		{
			return Data.IsNumber(v) ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : double.NaN;
		}

		private static string Text(object v)
		{
			return v == null || v == Missing ? string.Empty : Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// NULL = NULL is true here and comparing NULL with any other value is false, while N1QL
		/// gives NULL for both. Numbers compare by value across numeric types.
		/// </summary>
		private static bool Same(object a, object b)
		{
			if (a == Missing || b == Missing) return false;
			if (a == null || b == null) return a == null && b == null;
			if (Data.IsNumber(a) && Data.IsNumber(b)) return Number(a) == Number(b);
			if (a is bool || b is bool) return a.Equals(b);
			return Text(a) == Text(b);
		}

		public static int Order(object a, object b)
		{
			if (Data.IsNumber(a) && Data.IsNumber(b)) return Number(a).CompareTo(Number(b));
			if (a is string && b is string) return string.CompareOrdinal((string)a, (string)b);
			if (a == Missing || a == null) return b == Missing || b == null ? 0 : -1;
			return b == Missing || b == null ? 1 : string.CompareOrdinal(Text(a), Text(b));
		}

		private static bool Like(object value, object pattern)
		{
			if (!(value is string) || !(pattern is string)) return false;
			string regex = "^" + Regex.Escape((string)pattern).Replace("%", ".*").Replace("_", ".") + "$";
			return Regex.IsMatch((string)value, regex, RegexOptions.Singleline);
		}
		#endregion
	}
}
