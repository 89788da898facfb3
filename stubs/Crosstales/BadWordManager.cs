// Stand-in for Crosstales' Bad Word Filter (Crosstales.BWF.Manager.BadWordManager): checks text against plain
// word lists shipped at Resources/Data/BadWords ("source,word" a line, e.g. "global,..." or "english,...").
// A word matches as a whole word, in any case, also when its letters are spaced out or written with
// common digit look-alikes (0=o, 1=i, 3=e, 4=a, 5=s, 7=t, @=a, $=s).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Crosstales.BWF.Manager
{
	public static class BadWordManager
	{
		private const string LIST_PATH = "Data/BadWords";

		private static Dictionary<string, List<Regex>> sources;

		/// <summary>True if the text holds a bad word of any of the given sources (all sources when none given).</summary>
		public static bool Contains(string text, params string[] sourceNames)
		{
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			Load();
			string plain = Normalize(text);
			IEnumerable<string> names = sourceNames == null || sourceNames.Length == 0 ? sources.Keys : sourceNames.Select(s => s.ToLowerInvariant());
			foreach (string name in names)
			{
				List<Regex> words;
				if (sources.TryGetValue(name, out words) && words.Any(w => w.IsMatch(plain)))
				{
					return true;
				}
			}
			return false;
		}

		private static string Normalize(string text)
		{
			char[] chars = text.ToLowerInvariant().ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				int k = "013457@$".IndexOf(chars[i]);
				if (k >= 0)
				{
					chars[i] = "oieastas"[k];
				}
			}
			return new string(chars);
		}

		private static void Load()
		{
			if (sources != null)
			{
				return;
			}
			sources = new Dictionary<string, List<Regex>>();
			TextAsset list = Resources.Load<TextAsset>(LIST_PATH);
			if (list == null)
			{
				Debug.LogError("BadWordManager: word list " + LIST_PATH + " not found");
				return;
			}
			foreach (string raw in list.text.Split('\n'))
			{
				string line = raw.Trim();
				int comma = line.IndexOf(',');
				if (line.Length == 0 || line.StartsWith("#") || comma <= 0)
				{
					continue;
				}
				string source = line.Substring(0, comma).Trim().ToLowerInvariant();
				string word = line.Substring(comma + 1).Trim().ToLowerInvariant();
				List<Regex> words;
				if (!sources.TryGetValue(source, out words))
				{
					sources[source] = words = new List<Regex>();
				}
				string spaced = string.Join("[\\s._-]*", word.Select(c => Regex.Escape(c.ToString())).ToArray());
				words.Add(new Regex("(?<![a-z])" + spaced + "(?![a-z])", RegexOptions.CultureInvariant));
			}
		}
	}
}
