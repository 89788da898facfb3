/*
 * Resolves a requested language code to one of the supported codes and keeps the player's choice
 * in PlayerPrefs. Resolution lowercases the code, accepts it if supported, otherwise maps it
 * through LanguageFallbacks, and otherwise uses the default code, which is normalized the same way
 * with "en" as the last resort. Init sets either the default, when nothing is stored, or the
 * stored code, then hands the resolved code to Localization.language.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public static class LanguageSupport
	{
		public const string FALLBACK_DEFAULT_LANGAUGE_CODE = "en";
		public const string PLAYERPREFS_KEY = "LanguageSupport.LanguageCode";

		public static string defaultLanguageCode = FALLBACK_DEFAULT_LANGAUGE_CODE;
		/// <summary>
		/// Raw code as set or read from PlayerPrefs, not normalized; empty means nothing chosen
		/// yet, which ActualLanguageCode resolves to the default.
		/// </summary>
		static string languageCode = string.Empty;

		// All supported languages:
		public static List<string> SupportedLanguages = new List<string>()
		{
			"en",
			"fr",
			"es-mx",
			"pt-br",
			"de",
			"nl",
			"ja",
			"ko",
			"ru",
		};

		// Languages that may be passed in that are not supported will be mapped to the
		// closest language from the SupportedLanguages list above.
		//
		// FORMAT: LanguageFallback[attempted language code] = fallback language code
		public static Dictionary<string, string> LanguageFallbacks = new Dictionary<string, string>()
		{
			// French - redirect to 'fr'
			{ "fr-ca", "fr" },

			// Spanish - 'es' fallbacks in all countries to es-mx
			{ "es", "es-mx" },

			// Portuguese - 'pt' fallbacks in all countries to pt-br
			{ "pt", "pt-br" },

			{ "de-at", "de" },
			{ "de-li", "de" },
			{ "de-ch", "de" },
			{ "de-de", "de" },

			{ "es-es", "es-mx" },
			{ "es-us", "es-mx" },

			{ "fr-be", "fr" },
			{ "fr-ch", "fr" },
			{ "fr-fr", "fr" },

			{ "ja-jp", "ja" },

			{ "ko-kr", "ko" },

			{ "nl-au", "nl" },
			{ "nl-be", "nl" },
			{ "nl-nl", "nl" },

			{ "pt-pt", "pt-br" },

			{ "ru-ru", "ru" },
		};

		public static void Init( string defaultLanguage )
		{
			Logster.Log( "Default language : " + ( string.IsNullOrEmpty( defaultLanguage ) ? "Not Specified" : defaultLanguage ) );
			
			// With nothing stored, languageCode stays empty, so ActualLanguageCode falls to the
			// default; e.g. Init("es-ES") with no saved key resolves through "es-es" to "es-mx".
			if ( !PlayerPrefs.HasKey( PLAYERPREFS_KEY ) )
			{
				DefaultLanguageCode = defaultLanguage;
				if ( string.IsNullOrEmpty( DefaultLanguageCode ) ) 
				{	
					DefaultLanguageCode = FALLBACK_DEFAULT_LANGAUGE_CODE;
				}
			} 
			else 
			{
				// A stored code such as "pt-PT" is kept raw and resolved on read, lowercased to
				// "pt-pt" and mapped to "pt-br".
				languageCode = PlayerPrefs.GetString( PLAYERPREFS_KEY );
			}
			
			Localization.language = ActualLanguageCode;
		}

		public static void Clear()
		{
			// Only the stored key is removed; the in-memory languageCode keeps its value until
			// reassigned.
			PlayerPrefs.DeleteKey( PLAYERPREFS_KEY );
		}

		// This function handles all fallbacks and returns the actual language code
		public static string GetActualLanguageCode( string languageCode )
		{
			// Matching is exact after lowercasing, so a code with no entry, e.g. "it-it", resolves
			// to DefaultLanguageCode; each fallback target is itself in SupportedLanguages.
			string langCode = languageCode.ToLower();
			if ( SupportedLanguages.Contains( langCode ) )
			{
				return langCode;
			}
			else if ( LanguageFallbacks.ContainsKey( langCode ) )
			{
				return LanguageFallbacks[ langCode ];
			}

			return DefaultLanguageCode;
		}
		
		public static string ActualLanguageCode
		{ 
			get
			{
				// Reads the field directly rather than LanguageCode, so PlayerPrefs is not
				// consulted here.
				string langCode = languageCode.ToLower();
				if ( SupportedLanguages.Contains( langCode ) )
				{
					return langCode;
				}
				else if ( LanguageFallbacks.ContainsKey( langCode ) )
				{
					return LanguageFallbacks[ langCode ];
				}

				return DefaultLanguageCode;
			}
		}
		
		public static string LanguageCode
		{
			get
			{ 
				if ( string.IsNullOrEmpty( languageCode ) )
				{
					// Loaded lazily and cached; with no stored key the default code becomes the
					// cached value without being saved.
					languageCode = PlayerPrefs.GetString( PLAYERPREFS_KEY, DefaultLanguageCode );
				}
				return languageCode;
			}
			set
			{
				languageCode = value;
				// Stored as given, without normalization; readers resolve it through
				// ActualLanguageCode.
				PlayerPrefs.SetString( PLAYERPREFS_KEY, languageCode );
			}
		}

		public static string DefaultLanguageCode 
		{
			get
			{
				return defaultLanguageCode;
			}
			set
			{
				// Null, or a code neither supported nor in the fallback map, sets "en".
				if ( value != null )
				{
					string langCode = value.ToLower();
					if ( SupportedLanguages.Contains( langCode ) )
					{
						defaultLanguageCode = langCode;
					}
					else if ( LanguageFallbacks.ContainsKey( langCode ) )
					{
						defaultLanguageCode = LanguageFallbacks[ langCode ];
					}
					else
					{
						Debug.LogError( "Font with code: " + value + " is not supported and does not have a fallback. Setting font to: en" );
						
						defaultLanguageCode = FALLBACK_DEFAULT_LANGAUGE_CODE;
					}
				}	
				else
				{
					Debug.LogError( "Font with code: " + value + " is not supported and does not have a fallback. Setting font to: en" );
					
					defaultLanguageCode = FALLBACK_DEFAULT_LANGAUGE_CODE;
				}
			}
		}
	}
}
