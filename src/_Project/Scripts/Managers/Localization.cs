/*
 * Looks up translated strings in tables loaded from CSV text, where each row is a key followed by
 * one cell per language and a header row names the languages. LoadCSV fills either the main or the
 * preloaded table and selects the column matching LanguageSupport.ActualLanguageCode; setting
 * language reselects it. Get returns the cell at the selected column from the main table, falling
 * back to the preloaded table and then to the key itself. The other Get overloads and
 * GetShortTimeElapsed build on it by filling "*" markers and countdown placeholders in order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Core
{
	/// <summary>
	/// This class is used to handle localization of strings.
	/// </summary>
	public static class Localization
	{
		/// <summary>
		/// Set only by the language setter; until then the first Get assigns the language from
		/// LanguageSupport, and Dispose clears it again.
		/// </summary>
		private static bool localizationHasBeenSet = false;

		/// <summary>
		/// Localization is stored in a dictionary, where the first value is the key, and the rest are the translations.
		/// </summary>
		static string[] mLanguages = null;
		static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
		
		private static string mLanguage;
		/// <summary>
		/// Column index into each row's translations; -1 means no language matched, and Get then
		/// returns keys unchanged.
		/// </summary>
		static int mLanguageIndex = -1;
		static bool bEnabled = true;
		public static bool Initialized = false;

		/// <summary>
		/// Optional preloaded backup strings. Preloaded strings are used if a key is not found in the main dictionary.
		/// </summary>
		static Dictionary<string, string[]> mPreloadedDictionary = new Dictionary<string, string[]>();

		/// <summary>
		/// Returns the array of the loaded language keys.
		/// </summary>

		static public string[] knownLanguages
		{
			get
			{
				return mLanguages;
			}
		}

		/// <summary>
		/// Language used by localization.
		/// </summary>

		static public string language
		{
			get
			{
				return mLanguage;
			}
			set
			{
				mLanguage = value;
				localizationHasBeenSet = true;

				SelectLanguage ( mLanguage );
			}
		}

		/// <summary>
		/// Whether localization is enabled.
		/// </summary>

		static public bool enabled
		{
			get
			{
				return bEnabled;
			}
			set
			{
				bEnabled = value;
			}
		}

		/// <summary>
		/// Load the specified localization file.
		/// </summary>

		static public bool LoadCSV( UnityEngine.Object data, bool preloadedStrings = false )
		{
			return LoadCSV( data as TextAsset, preloadedStrings );
		}

		/// <summary>
		/// Load an asset using the specified text data.
		/// </summary>

		static public bool LoadCSV( TextAsset asset, bool preloadedStrings = false )
		{
			ByteReader reader = new ByteReader( asset );
			StringList parts = reader.ReadCSV();
			// Text with fewer than two header cells is rejected before any state changes.
			if ( parts.Count < 2 ) return false;

			// Overriding the localized value used for base key
			parts[0] = "KEY";

			// The first line should contain "KEY", followed by language columns
			if ( !string.Equals( parts[0], "KEY" ) )
			{
				Debug.LogError( "Invalid localization CSV file. The first value is expected to be 'KEY', followed by language columns.\n" +
					"Instead found '" + parts[0] + "'", asset );
				return false;
			}

			// Languages used for the localization

			mLanguages = new string[ parts.Count - 1 ];
			// Language names are lowercased so they compare with the lowercase codes
			// LanguageSupport produces.
			for ( int i = 0; i < mLanguages.Length; ++i )
				mLanguages[i] = parts[i + 1].ToLower();

			// Clear the dictionary of entries
			Dictionary<string, string[]> dictionary = preloadedStrings ? mPreloadedDictionary : mDictionary;
			// Only the chosen table is cleared, so loading preloaded strings leaves the main table
			// intact and vice versa.
			dictionary.Clear();

			// The header row is still in parts on the first pass, so it is stored under "KEY" with
			// the language names as values; SelectLanguage later searches that entry for the
			// column index.
			while ( parts != null )
			{
				AddCSV( parts, dictionary );
				parts = reader.ReadCSV();
			}

			// Selects against the main table when it has entries, else the preloaded one; this
			// does not set localizationHasBeenSet.
			SelectLanguage( LanguageSupport.ActualLanguageCode );
			Initialized = true;
			return true;
		}

		/// <summary>
		/// Select the specified language.
		/// </summary>

		static bool SelectLanguage ( string language )
		{
			// Reset first so a failed match leaves no stale column.
			mLanguageIndex = -1;
			
			if ( mDictionary.Count == 0 && mPreloadedDictionary.Count == 0 )
			{
				return false;
			}

			string[] keys;
			// Column positions come from the main table's header whenever it holds entries, and
			// the same index is then used for preloaded rows, so both tables need the same
			// language column order.
			Dictionary<string, string[]> dictionaryInUse = mDictionary.Count == 0 ? mPreloadedDictionary : mDictionary;
			if ( dictionaryInUse.TryGetValue( "KEY", out keys ) )
			{	
				for ( int i = 0; i < keys.Length; ++i )
				{
					// Header cells are lowercased but the argument is not, so a caller must pass a
					// lowercase code; e.g. header "KEY,en,fr" gives "fr" index 1.
					if ( keys[i].ToLower() == language )
					{
						mLanguageIndex = i;
						mLanguage = language;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Convenience function -- add a single CSV entry to the dictionary.
		/// </summary>

		static void AddCSV( StringList values, Dictionary<string, string[]> dictionary )
		{
			// Rows with only a key are ignored; duplicate keys keep the first row read.
			if ( values.Count < 2 ) return;
			string key;

			key = values[0];
			
			string[] vals = new string[values.Count - 1];
			for ( int i = 1; i < values.Count; ++i )
				vals[i - 1] = values[i];
			
			try
			{
				if ( !dictionary.ContainsKey( key ) )
				{
					dictionary.Add( key, vals );
				}
			}
			catch ( Exception ex )
			{
				Debug.LogError( "Unable to add '" + key + "' to the Localization dictionary.\n" + ex.Message );
			}
		}

		/// <summary>
		/// Returns the localized value for the specified key.
		/// </summary>

		static public string Get( string key )
		{
			// A disabled localizer returns an empty string from every Get overload.
			if ( !bEnabled )
				return string.Empty;
			
			if ( !localizationHasBeenSet )
			{
				language = LanguageSupport.ActualLanguageCode;
			}
			
			string[] vals;
			// A key present in the main table but lacking the selected column returns the key
			// itself without trying the preloaded table, while a key absent from the main table
			// falls through to the preloaded one. E.g. row "hello,Hello,Bonjour" with index 1
			// returns "Bonjour".
			if ( mLanguageIndex != -1 && mDictionary.Count > 0 && mDictionary.TryGetValue( key, out vals ) )
			{
				if ( mLanguageIndex < vals.Length )
					return vals[mLanguageIndex];
			}
			else if ( mLanguageIndex != -1 && mPreloadedDictionary.Count > 0 )
			{
				if ( mPreloadedDictionary.TryGetValue( key, out vals ) )
				{
					if ( mLanguageIndex < vals.Length )
						return vals[mLanguageIndex];
				}
			}	
			// An unknown key, or no selected language, returns the key itself.
			return key;
		}
		
		static public string Get ( string key, StringList orderedReplacements )
		{
			if ( !bEnabled )
				return string.Empty;
			
			string localString = Get( key );
			// Each "*" marker takes the next replacement in order and leftovers are removed; e.g.
			// "* of *" with ["3"] becomes "3 of ". Because each search starts from the beginning,
			// a "*" inside an inserted value is taken by the next replacement.
			string replacement = "*";

			if ( orderedReplacements != null && orderedReplacements.Count > 0 )
			{
				foreach ( string add in orderedReplacements )
				{
					localString = ReplaceFirst( localString, replacement, add );
				}
			}

			// Remove any replacement markers that are left over.

			while ( localString.IndexOf( replacement ) != -1 )
			{
				localString = ReplaceFirst( localString, replacement, string.Empty);
			}

			return localString;
		}
		
		static public string Get ( string key, StringList orderedReplacements, TimeSpan timeRemaining )
		{
			if ( !bEnabled )
				return string.Empty;
			
			string localString = Get( key, orderedReplacements );

			// Each placeholder is replaced once; with 1 day 2 h 3 min 4 s the dhms form is
			// "01:02:03:04", the hms form "02:03:04" and the ms form "03:04", so larger units are
			// dropped rather than carried into smaller ones.
			localString = ReplaceFirst( localString, "(countdown_timer_dhms)", string.Format( "{0:00}:{1:00}:{2:00}:{3:00}", timeRemaining.Days, timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds ) );
			localString = ReplaceFirst( localString, "(countdown_timer_hms)", string.Format( "{0:00}:{1:00}:{2:00}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds ) );
			localString = ReplaceFirst( localString, "(countdown_timer_ms)", string.Format( "{0:00}:{1:00}", timeRemaining.Minutes, timeRemaining.Seconds ) );

			// The dynamic form starts at the largest non-zero unit among days and hours, e.g. 0
			// days 5 h 7 min 9 s gives "05:07:09".
			if ( timeRemaining.Days > 0 )
			{
				localString = ReplaceFirst( localString, "(countdown_timer_dynamic)", string.Format( "{0:00}:{1:00}:{2:00}:{3:00}", timeRemaining.Days, timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds ) );
			}
			else if ( timeRemaining.Hours > 0 )
			{
				localString = ReplaceFirst( localString, "(countdown_timer_dynamic)", string.Format( "{0:00}:{1:00}:{2:00}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds ) );
			}
			else
			{
				localString = ReplaceFirst( localString, "(countdown_timer_dynamic)", string.Format( "{0:00}:{1:00}", timeRemaining.Minutes, timeRemaining.Seconds ) );
			}

			return localString;
		}

		static public string GetShortTimeElapsed ( TimeSpan timespan )
		{
			// The largest non-zero unit decides the key, with the singular key only for exactly 1;
			// e.g. 90 minutes gives "hours_ago_singular" with "1", and a zero span gives
			// "seconds_ago_plural" with "0".
			if ( timespan.Days > 0 )
			{
				string key = ( timespan.Days == 1 ) ? "days_ago_singular" : "days_ago_plural";
				return Get( key, new StringList() { timespan.Days.ToString() });
			} 
			else if ( timespan.Hours > 0 )
			{
				string key = ( timespan.Hours == 1 ) ? "hours_ago_singular" : "hours_ago_plural";
				return Get( key, new StringList() { timespan.Hours.ToString() });
			}
			else if ( timespan.Minutes > 0 )
			{
				string key = ( timespan.Minutes == 1 ) ? "minutes_ago_singular" : "minutes_ago_plural";
				return Get( key, new StringList() { timespan.Minutes.ToString() });
			}
			else
			{
				string key = ( timespan.Seconds == 1 ) ? "seconds_ago_singular" : "seconds_ago_plural";
				return Get( key, new StringList() { timespan.Seconds.ToString() });
			}
		}
		
		static public string ReplaceFirst(string text, string search, string replace)
		{
			// Returns text unchanged when search is absent; otherwise only the first occurrence is
			// swapped.
			int pos = text.IndexOf(search);
			if (pos < 0)
			{
				return text;
			}
			return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
		}
		
		static public bool Exists( string key )
		{
			// A key counts as present when it or its " Mobile" variant is in either table,
			// although Get itself looks up only the exact key.
			if ( mDictionary.ContainsKey( key + " Mobile" ) )
			{
				return true;
			}
			else if ( mPreloadedDictionary.ContainsKey( key + " Mobile") )
			{
				return true;
			}
			return mDictionary.ContainsKey( key ) || mPreloadedDictionary.ContainsKey( key );
		}
		
		static public void Dispose()
		{
			// Returns to the state before any load; mLanguage is not cleared.
			mDictionary.Clear();
			mPreloadedDictionary.Clear();
			
			mLanguages = null;
			localizationHasBeenSet = false;
			mLanguageIndex = -1;
			bEnabled = true;
			Initialized = false;
		}
	}
}
