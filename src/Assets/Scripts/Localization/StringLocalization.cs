/*
 * Loads a JSON localization table for one language into a key-to-string dictionary and serves
 * lookups, with optional placeholder replacement. Init selects English and then loads. SetLanguage
 * alone changes nothing until LoadLocalization runs again, because the dictionary holds only the
 * language chosen at load time. Missing keys come back unchanged, so callers see the key text
 * rather than null.
 */
using System;
using System.Collections.Generic;
using LitJson;
using JalraTra.Core.Common;
using UnityEngine;

public class StringLocalization : Singleton<StringLocalization>
{
	/// <summary>
	/// Any system language outside these six falls back to EN in SystemToKnownLanguage.
	/// </summary>
	private enum KnownLanguages{ EN, FR, IT, GE, SP, JP };

	#region inspector

	[SerializeField]
	private TextAsset _LocalizationFile;

	#endregion inspector

	#region Globals

	private KnownLanguages _CurrentLanguage;

	private Dictionary<string, string> _LocalizedStrings = new Dictionary<string, string> ();

	#endregion Globals

	#region Interface

	protected override void Init ()
	{
		base.Init ();

		SetLanguage (SystemLanguage.English);

		LoadLocalization ();
	}

	public void LoadLocalization()
    {
        // clear all previous localized strings if any
        _LocalizedStrings.Clear();

        // The file is read as a JSON array of objects, each with an "id" field and one field per
        // language key. Entries whose id, or whose value for the current language, is missing or
        // not a string are skipped without a log.
        JsonData localizationJson = JsonMapper.ToObject(_LocalizationFile.text);

        string currentLanguageKey = GetCurrentLanguageKey();

        // go through our entire json localization file and assign key-value pairs to our dictionary
        for(int i=0; i < localizationJson.Count; i++)
        {
                // try and get the id and value for a specific string, may be null since we are using predefined language templates
                // meaning that if we have languages not supported at the moment by the system language, then we will not find them 
                var id = localizationJson[i]["id"];
                var value = localizationJson[i][currentLanguageKey];

                if (id != null && id.IsString)
                {
                    if (value != null && value.IsString)
                    {
                        var keyString = (string) id;
                        var valueString = (string) value;

                        // Empty keys and empty values are only logged; the entry is still added,
                        // so an empty value will later be returned by GetString.
                        if (string.IsNullOrEmpty(keyString))
                        {
                            Logging.LogError("[StringLocalization] Error: value supplied with empty key.");
                        }

                        if (string.IsNullOrEmpty(valueString))
                        {
                            Logging.LogWarning("[StringLocalization] Error: key supplied with empty value [" + keyString + "].");
                        }

                        // On a duplicate id the first entry wins, and later ones are logged and
                        // dropped.
                        if (!_LocalizedStrings.ContainsKey(keyString))
                        {
                            _LocalizedStrings.Add(keyString, valueString);
                        }
						else
						{
							Logging.LogError("[StringLocalization] Error: found for key '" + keyString + "' the string '" + valueString + "' but already have the string '" + _LocalizedStrings[keyString] + "'");
						}
                    }
                }
        }
    }

	public void SetLanguage(SystemLanguage newLanguage)
	{
		_CurrentLanguage = SystemToKnownLanguage (newLanguage);
	}

	public string GetString (string key)
	{
        if (string.IsNullOrEmpty(key))
        {
            return key;
        }
        if(_LocalizedStrings.ContainsKey(key))
        {
            return _LocalizedStrings[key];
        }
        else
        {
            return key;
        }
    }

	public string GetStringWithIntReplacement (string key, string replaceString, int number)
	{
		string initialString = GetString (key);

		// Every occurrence is replaced, e.g. "Level {n}" with "{n}" and 3 gives "Level 3". If the
		// key is missing, the key text itself is searched. replaceString must be non-empty, since
		// string.Replace throws on null or empty.
		return initialString.Replace (replaceString, number.ToString ());
	}

    public string GetStringWithStringReplacement(string key, string replaceString, string replacement)
    {
		string initialString = GetString (key);

        return initialString.Replace(replaceString, replacement);
    }

    public string GetStringWithReplacements (string key, Dictionary<string, string> replacements)
    {
		string initialString = GetString (key);

        // Replacements run in dictionary enumeration order over the growing result, so a value
        // that contains another pair's key can be replaced again.
        foreach(KeyValuePair<string, string> kvp in replacements)
        {
            initialString = initialString.Replace(kvp.Key, kvp.Value);
        }

        return initialString;
    }

	public bool HasKey(string key)
	{
		return _LocalizedStrings.ContainsKey (key);
	}

    /// <summary>
    /// Find the key by exact match of the value, this is reversing the localization from value to key
    /// </summary>
	public string FindKeyForValue(string value, StringComparison comparisonType)
    {
        // Linear scan over all entries. With duplicate values, whichever matching entry the
        // enumeration reaches first is returned; null means no match.
        foreach(KeyValuePair<string, string> kvp in _LocalizedStrings)
        {
            if(kvp.Value.Equals(value, comparisonType))
            {
                return kvp.Key;
            }
        }

        return null;
    }

	#endregion Interface

	#region Private

	private KnownLanguages SystemToKnownLanguage(SystemLanguage language)
	{
		switch (language)
		{
		case SystemLanguage.French:

			return KnownLanguages.FR;

		case SystemLanguage.German:

			return KnownLanguages.GE;

		case SystemLanguage.Italian:

			return KnownLanguages.IT;

		case SystemLanguage.Spanish:

			return KnownLanguages.SP;

		case SystemLanguage.Japanese:

			return KnownLanguages.JP;
		
		default:

			return KnownLanguages.EN;
		}
	}

	private string GetCurrentLanguageKey()
	{
		// Every KnownLanguages member has a case below, so this empty default is not returned for
		// values produced by SystemToKnownLanguage.
		string languageKey = string.Empty;

		switch (_CurrentLanguage)
		{
		case KnownLanguages.EN:

			languageKey = "englishUS";

			break;

		case KnownLanguages.FR:

			languageKey = "french";

			break;

		case KnownLanguages.GE:

			languageKey = "german";

			break;

		case KnownLanguages.IT:

			languageKey = "italian";

			break;

		case KnownLanguages.SP:

			languageKey = "spanish";

			break;

		case KnownLanguages.JP:

			languageKey = "japanese";

			break;
		}

		return languageKey;
	}

	#endregion Private
}
