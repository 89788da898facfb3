// Stand-in for I2 Localization (I2.Loc): ScriptLocalization.Get, LocalizationManager and the Localize component
// that a prefab puts on a label. Terms come from a plain table shipped at Resources/Data/Localization (CSV:
// Key,English,Spanish,French,German, one term a line); CurrentLanguage picks the column. A missing term gives null.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		private const string TABLE_PATH = "Data/Localization";

		private static List<string> languages;
		private static Dictionary<string, string[]> terms;
		private static string currentLanguage;

		/// <summary>When set, translations come back mangled, to spot labels that are not localized.</summary>
		public static bool MangleLocalizedLabels { get; set; }

		/// <summary>The language of the column used; the first language of the table by default.</summary>
		public static string CurrentLanguage
		{
			get
			{
				Load();
				return currentLanguage;
			}
			set
			{
				Load();
				if (!languages.Contains(value))
				{
					Debug.LogWarning("I2: no language '" + value + "' in " + TABLE_PATH);
					return;
				}
				currentLanguage = value;
			}
		}

		public static string GetTermTranslation(string term)
		{
			Load();
			string[] row;
			if (string.IsNullOrEmpty(term) || !terms.TryGetValue(term, out row))
			{
				return null;
			}
			int column = languages.IndexOf(currentLanguage) + 1;
			string text = column < row.Length ? row[column] : null;
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			return MangleLocalizedLabels ? Mangle(text) : text;
		}

		private static string Mangle(string text)
		{
			StringBuilder sb = new StringBuilder("[");
			foreach (char c in text)
			{
				sb.Append(char.IsLower(c) ? char.ToUpperInvariant(c) : char.IsUpper(c) ? char.ToLowerInvariant(c) : c);
			}
			return sb.Append("]").ToString();
		}

		private static void Load()
		{
			if (terms != null)
			{
				return;
			}
			terms = new Dictionary<string, string[]>();
			languages = new List<string>();
			TextAsset table = Resources.Load<TextAsset>(TABLE_PATH);
			if (table == null)
			{
				Debug.LogError("I2: localization table " + TABLE_PATH + " not found");
				return;
			}
			string[] lines = table.text.Replace("\r", string.Empty).Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].Trim().Length == 0)
				{
					continue;
				}
				string[] fields = SplitCsvLine(lines[i]);
				if (languages.Count == 0)
				{
					for (int c = 1; c < fields.Length; c++)
					{
						languages.Add(fields[c].Trim());
					}
					continue;
				}
				terms[fields[0].Trim()] = fields;
			}
			currentLanguage = languages.Count > 0 ? languages[0] : null;
		}

		private static string[] SplitCsvLine(string line)
		{
			List<string> fields = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (quoted)
				{
					if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
					{
						field.Append('"');
						i++;
					}
					else if (c == '"')
					{
						quoted = false;
					}
					else
					{
						field.Append(c);
					}
				}
				else if (c == '"')
				{
					quoted = true;
				}
				else if (c == ',')
				{
					fields.Add(field.ToString());
					field.Length = 0;
				}
				else
				{
					field.Append(c);
				}
			}
			fields.Add(field.ToString());
			return fields.ToArray();
		}
	}

	/// <summary>A label's term: as the label is enabled, its TextMeshPro text becomes the term's translation (kept when the term has none).</summary>
	public class Localize : MonoBehaviour
	{
		[SerializeField] private string mTerm;

		void OnEnable()
		{
			string translation = LocalizationManager.GetTermTranslation(mTerm);
			TMPro.TextMeshPro label = GetComponent<TMPro.TextMeshPro>();
			if (translation != null && label != null)
			{
				label.text = translation;
			}
		}
	}

	public static class ScriptLocalization
	{
		public static string Get(string term)
		{
			return LocalizationManager.GetTermTranslation(term);
		}
	}
}
