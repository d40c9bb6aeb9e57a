/*
 * Looks up display text for short codes in an XML file that the static constructor loads once,
 * matching the code case-insensitively and then choosing the MapTo entry for a language.
 * Translate(code) takes the language from the current login or the DefaultLanguage parameter,
 * checks a per-language Hashtable cache, falls back to English, and caches what it finds so later
 * calls skip the XPath queries. When no text is found the code itself is returned, and it is
 * logged if ReportNoTranslations is TRUE.
 */
using System;
using galraria.rma;
using System.Xml;

namespace solsania.components
{
	public class LanguageLoader
	{
		/// <summary>
		/// Sentinel returned by Translate(language, code) when no text exists; the public callers
		/// swap it for the code before returning.
		/// </summary>
		private const string NoTranslation = "No Translation";
		
		/// <summary>
		/// Upper-cased before the comparison with "TRUE", so any casing of true in the parameter
		/// turns on logging of missing translations.
		/// </summary>
		private static string reportNoTranslations = galraria.rma.Utils.sParameter("ReportNoTranslations", "FALSE").ToUpper();
		/// <summary>
		/// Outer table keyed by language, each value an inner Hashtable from code to text; null
		/// until AddToCache first runs.
		/// </summary>
		private static System.Collections.Hashtable translationCache = null;
		private static readonly object cacheLock = new object();
		
		private static XmlDataDocument xmlData;

		/// <summary>
		/// Loads languageConfig.xml from the config folder once per process. Load errors are logged
		/// at Critical and not rethrown, so later lookups run against whatever xmlData then holds.
		/// </summary>
		static LanguageLoader()
		{
			galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Debug, "LanguageLoader() >>>>" );
			
			try
			{
				xmlData = new XmlDataDocument();
				xmlData.Load( galraria.rma.Utils.ConfigPath + "/languageConfig.xml" );
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Debug, "LanguageLoader() LOADED: " + galraria.rma.Utils.ConfigPath + "/languageConfig.xml" );
			}
			catch( XmlException xexp)
			{
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical,"LanguageLoader() ERROR " + xexp.Message);
			}
			catch(Exception exp)
			{
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical,"LanguageLoader() ERROR " + exp.Message);
				return;
			}
			galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Debug, "LanguageLoader() <<<<" );
		}
	
		/// <summary>
		/// Every kind of miss (no cache, no table for the language, no entry for the code) returns
		/// "". AddToCache never stores "", so "" always means a miss.
		/// </summary>
		private static string FromCache(string language, string code)
		{
			if( translationCache == null )
				return "";

			System.Collections.Hashtable langCache = (System.Collections.Hashtable)translationCache[language];

			if( langCache == null )
				return "";

			string translation = (string)langCache[code];

			if( translation == null )
				return "";
		
			return translation;
		}

		/// <summary>
		/// Builds the outer and per-language tables on demand under cacheLock. Empty text and the
		/// sentinel are not stored. Hashtable.Add throws on a duplicate key and the empty catch
		/// swallows it, so the first text stored for a code is kept.
		/// </summary>
		private static void AddToCache( string language, string code, string translation )
		{
			lock( cacheLock )
			{
			if( translationCache == null )
				translationCache = new System.Collections.Hashtable();
			if( translationCache[ language ] == null )
				translationCache[ language ] = new System.Collections.Hashtable();
			System.Collections.Hashtable langCache = (System.Collections.Hashtable)translationCache[language];

			try
			{
				if( translation != "" && translation != LanguageLoader.NoTranslation )
					langCache.Add( code, translation );
			}
			catch {}
			}
		}

		/// <summary>
		/// Empty codes and codes over 30 characters are returned unchanged with no lookup. Example:
		/// a user with language "FR" asks for "Save"; if there is no French text, the English text
		/// is used and cached under "fr", so later French requests return it straight from the
		/// cache.
		/// </summary>
		public static string Translate(string code)
		{
			string translation = "";
			if( code == "" || code.Length > 30 )
				return code;

			LoggedInDetails login = galraria.rma.Utils.CurrentLogin;
			string language = login.IsLoggedIn ? login.Language.ToLower() : galraria.rma.Utils.sParameter( "DefaultLanguage", "en" );
							
			string cached = FromCache( language, code );
			if( cached != "" )
				translation = cached;
			else
			{
				translation = Translate( language, code );
				if( translation == NoTranslation && language != "en" )
					translation = LanguageLoader.Translate( "en", code ); // try English
			}	
			// If nothing matched, the code itself is cached, so the next call is a cache hit and
			// repeats neither the XPath lookups nor the log line.
			if( translation == NoTranslation )
				AddToCache( language, code, code );	// var used so we don't continually spool this out
			else
				AddToCache( language, code, translation );

			if(translation == NoTranslation)
			{
				if( reportNoTranslations == "TRUE" )
					galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "Trace", "No translation for " + code );
				translation = code;
			}
			return translation;
		}

		/// <summary>
		/// Looks up only the configured default language, with no cache and no English fallback.
		/// </summary>
		public static string TranslateDefaultLanguage(string code)
		{
			string lang = galraria.rma.Utils.sParameter( "DefaultLanguage", "en" );
			
			string tlat = Translate(lang, code);
			if(tlat == LanguageLoader.NoTranslation)
			{
				if( reportNoTranslations == "TRUE" )
					galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "Trace", "No translation for " + code );
				tlat = code;
			}
			return tlat;
		}
		
		
		/// <summary>
		/// Translate the specified code into the text to be shown for the language passed into the function
		/// </summary>
		public static string Translate(string language, string code)
		{
			// @Lang must match the lower-cased language exactly. The Legend match folds only ASCII
			// a-z on both sides. The sentinel is returned when the Code element, its MapTo for the
			// language, or a non-empty Text attribute is missing.
			language = language.ToLower();

			string  translation = NoTranslation;
			string query = @"/LanguageSettings/Code[ translate(@Legend,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = translate(" + XPathLiteral(code) + ",'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') ]";
			XmlNode node = xmlData.SelectSingleNode( query );
			if( node == null )
				return NoTranslation; /* Translation not found */
			
			query = @"./MapTo[ @Lang = " + XPathLiteral(language) + " ]";
			XmlNode trans = node.SelectSingleNode( query );

			if( trans == null )
				return NoTranslation;

			string translate = ((XmlElement)trans).GetAttribute("Text");
			if( translate==null | translate=="")
				return NoTranslation;
			return translate;
		}

		/// <summary>
		/// Makes any string usable as an XPath literal: single quotes if it has none, else double
		/// quotes, else concat() pieces. Example: it's "x" becomes concat('it',"'",'s "x"').
		/// </summary>
		private static string XPathLiteral(string value)
		{
			if( value == null )
				value = "";
			if( value.IndexOf('\'') < 0 )
				return "'" + value + "'";
			if( value.IndexOf('"') < 0 )
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}
	}
}
