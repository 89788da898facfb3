// Stand-in for the maker's gs game-services SDK (gs.eval.parser): a small expression evaluator over the
// state tree, used for quest unlock/completion checks and asset load criteria. It knows literals
// (numbers, 'strings', "strings", true, false, null), dot paths into the state, + - * / %,
// comparisons (== != < <= > >=), && || ! (and, or, not) and parentheses. '-' directly between
// letters/digits belongs to a path (quest ids like "ftue-1"): subtraction of paths is written with spaces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using gs.data;

namespace gs.eval.parser
{
	public class ExpressionParser
	{
		private readonly string text;
		private readonly object[] scopes;
		private int pos;

		/// <param name="expression">The expression text.</param>
		/// <param name="scopes">Trees that dot paths are looked up in, first one first.</param>
		public ExpressionParser(string expression, params object[] scopes)
		{
			text = expression ?? string.Empty;
			this.scopes = scopes ?? new object[0];
		}

		/// <summary>Evaluates the expression: "true"/"false" for truth values, numbers and strings as text.</summary>
		public string parse()
		{
			return Format(Evaluate());
		}

		public static string Format(object value)
		{
			if (value == null) return "null";
			if (value is bool) return (bool)value ? "true" : "false";
			if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>Evaluates the expression to a bool, double, string or the value found at a path.</summary>
		public object Evaluate()
		{
			pos = 0;
			if (string.IsNullOrEmpty(text.Trim())) return true;
			object value = ParseOr();
			SkipSpace();
			if (pos < text.Length) throw new FormatException("Unexpected '" + text.Substring(pos) + "' in expression: " + text);
			return value;
		}

		public static bool IsTrue(object value)
		{
			if (value == null) return false;
			if (value is bool) return (bool)value;
			if (Data.IsNumber(value)) return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
			var s = value as string;
			if (s != null) return s.Length > 0 && s != "false";
			return true;
		}

		#region Grammar
		private object ParseOr()
		{
			object left = ParseAnd();
			while (Accept("||") || AcceptWord("or"))
			{
				object right = ParseAnd();
				left = IsTrue(left) || IsTrue(right);
			}
			return left;
		}

		private object ParseAnd()
		{
			object left = ParseEquality();
			while (Accept("&&") || AcceptWord("and"))
			{
				object right = ParseEquality();
				left = IsTrue(left) && IsTrue(right);
			}
			return left;
		}

		private object ParseEquality()
		{
			object left = ParseComparison();
			while (true)
			{
				if (Accept("==")) left = AreEqual(left, ParseComparison());
				else if (Accept("!=")) left = !AreEqual(left, ParseComparison());
				else return left;
			}
		}

		private object ParseComparison()
		{
			object left = ParseAdditive();
			while (true)
			{
				string op = Accept("<=") ? "<=" : Accept(">=") ? ">=" : Accept("<") ? "<" : Accept(">") ? ">" : null;
				if (op == null) return left;
				object right = ParseAdditive();
				int c = Compare(left, right);
				left = op == "<" ? c < 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : c >= 0;
			}
		}

		private object ParseAdditive()
		{
			object left = ParseMultiplicative();
			while (true)
			{
				if (Accept("+"))
				{
					object right = ParseMultiplicative();
					left = left is string || right is string ? (object)(Format(left) + Format(right)) : Number(left) + Number(right);
				}
				else if (Accept("-")) left = Number(left) - Number(ParseMultiplicative());
				else return left;
			}
		}

		private object ParseMultiplicative()
		{
			object left = ParseUnary();
			while (true)
			{
				if (Accept("*")) left = Number(left) * Number(ParseUnary());
				else if (Accept("/")) left = Number(left) / Number(ParseUnary());
				else if (Accept("%")) left = Number(left) % Number(ParseUnary());
				else return left;
			}
		}

		private object ParseUnary()
		{
			if (Accept("!") || AcceptWord("not")) return !IsTrue(ParseUnary());
			if (Accept("-")) return -Number(ParseUnary());
			if (Accept("+")) return Number(ParseUnary());
			return ParsePrimary();
		}

		private object ParsePrimary()
		{
			SkipSpace();
			if (pos >= text.Length) throw new FormatException("Unexpected end of expression: " + text);
			char c = text[pos];
			if (c == '(')
			{
				pos++;
				object value = ParseOr();
				if (!Accept(")")) throw new FormatException("Missing ')' in expression: " + text);
				return value;
			}
			if (c == '\'' || c == '"') return ReadString(c);
			if (char.IsDigit(c) || (c == '.' && pos + 1 < text.Length && char.IsDigit(text[pos + 1]))) return ReadNumber();
			if (char.IsLetter(c) || c == '_' || c == '$')
			{
				string path = ReadPath();
				switch (path)
				{
					case "true": return true;
					case "false": return false;
					case "null": return null;
				}
				return Lookup(path);
			}
			throw new FormatException("Unexpected '" + c + "' in expression: " + text);
		}
		#endregion

		#region Tokens
		private void SkipSpace()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
		}

		private bool Accept(string token)
		{
			SkipSpace();
			if (string.CompareOrdinal(text, pos, token, 0, token.Length) != 0) return false;
			// "<" must not eat the start of "<=", "!" not of "!=", "=" never stands alone.
			if ((token == "<" || token == ">" || token == "!") && pos + 1 < text.Length && text[pos + 1] == '=') return false;
			pos += token.Length;
			return true;
		}

		private bool AcceptWord(string word)
		{
			SkipSpace();
			int end = pos + word.Length;
			if (end > text.Length || string.Compare(text, pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
			if (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_' || text[end] == '.')) return false;
			pos = end;
			return true;
		}

		private string ReadString(char quote)
		{
			var sb = new StringBuilder();
			pos++;
			while (pos < text.Length && text[pos] != quote)
			{
				if (text[pos] == '\\' && pos + 1 < text.Length) pos++;
				sb.Append(text[pos++]);
			}
			if (pos >= text.Length) throw new FormatException("Unclosed string in expression: " + text);
			pos++;
			return sb.ToString();
		}

		private double ReadNumber()
		{
			int start = pos;
			while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
			if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
			{
				pos++;
				if (pos < text.Length && (text[pos] == '+' || text[pos] == '-')) pos++;
				while (pos < text.Length && char.IsDigit(text[pos])) pos++;
			}
			return double.Parse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		/// <summary>A dot path: letters, digits, '_' and '$'; '.' between segments; '-' inside a segment when a
		/// letter or digit follows it (quest ids like "ftue-1"), so subtraction of a path needs spaces.</summary>
		private string ReadPath()
		{
			int start = pos;
			while (pos < text.Length)
			{
				char c = text[pos];
				bool next = pos + 1 < text.Length;
				if (char.IsLetterOrDigit(c) || c == '_' || c == '$') pos++;
				else if (c == '.' && next && (char.IsLetterOrDigit(text[pos + 1]) || text[pos + 1] == '_')) pos++;
				else if (c == '-' && next && pos > start && (char.IsLetterOrDigit(text[pos + 1]) || text[pos + 1] == '_')) pos++;
				else break;
			}
			return text.Substring(start, pos - start);
		}
		#endregion

		#region Values
		private object Lookup(string path)
		{
			foreach (var scope in scopes)
			{
				object value;
				if (scope != null && Data.TryFind(scope, path, out value)) return value;
			}
			return null;
		}

		private static double Number(object value)
		{
			if (value == null) return 0;
			if (value is bool) return (bool)value ? 1 : 0;
			if (Data.IsNumber(value)) return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			double d;
			var s = value as string;
			if (s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
			throw new FormatException("Not a number: " + Format(value));
		}

		private static bool AreEqual(object a, object b)
		{
			if (a == null || b == null) return a == null && b == null;
			if ((Data.IsNumber(a) || a is bool) && (Data.IsNumber(b) || b is bool)) return Number(a) == Number(b);
			if (Data.IsNumber(a) || Data.IsNumber(b))
			{
				double x, y;
				if (double.TryParse(Format(a), NumberStyles.Float, CultureInfo.InvariantCulture, out x)
					&& double.TryParse(Format(b), NumberStyles.Float, CultureInfo.InvariantCulture, out y)) return x == y;
				return false;
			}
			return string.Equals(Format(a), Format(b), StringComparison.Ordinal);
		}

		private static int Compare(object a, object b)
		{
			if (a is string && b is string) return string.CompareOrdinal((string)a, (string)b);
			return Number(a).CompareTo(Number(b));
		}
		#endregion
	}
}
