/*
 * Holds the translated strings for one language, loaded from a JSON text resource into a string
 * dictionary. Setting CurrentLanguage to a different value reloads it, and the GetTranslation
 * overloads look keys up directly.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;
using System;

public class LanguageManager : MonoBehaviour
{
	public enum Languages
	{
		None,
        TR,
		FR,
		IT,
        DE,
        ES,
		EN
	}
	
	public Dictionary<string, string> dictionary;
	
	#region fields
	private Languages _currentLanguage = Languages.None;

	public Languages CurrentLanguage
	{
		get
		{
			return _currentLanguage;
		}
		set
		{
			// Only a changed value reloads. Because the field starts as None, nothing is loaded
			// until another language is assigned.
			if (value != _currentLanguage)
			{
				LoadLanguage(value);
			}

			_currentLanguage = value;
		}
	}
	#endregion

	private void LoadLanguage(Languages language)
	{

		// Loads "Text Assets/languageData-" plus the enum name, for example languageData-FR. Each
		// value is stored through ToString.
		string jsonString = (Resources.Load("Text Assets/languageData-" + language.ToString(), typeof(TextAsset)) as TextAsset).text;
		Dictionary<string, object> rawDict = Json.Deserialize(jsonString) as Dictionary<string, object>;
		dictionary = new Dictionary<string, string>(rawDict.Count);


		foreach (var item in rawDict)
		{
			dictionary.Add(item.Key.ToString(), item.Value.ToString());
		}

        // The native names are added after the JSON entries. Add throws if the JSON already holds
        // one of these keys.
        dictionary.Add("TR", "Türkçe");
        dictionary.Add("EN", "Englısh");
        dictionary.Add("ES", "Español");
        dictionary.Add("IT", "Italıano");
        dictionary.Add("FR", "Françaıs");
        dictionary.Add("DE", "Deutsch");

        GC.Collect();
	}

	#region gettranslation

    public string GetTranslation( ObjectivesManager.Objective objective, bool isDesc )
	{
        if( isDesc )
        {
            if( objective.HasFormattedDescription )
                return string.Format( dictionary[objective.DescriptionKey], objective.Condition.ToString( "N0" ) );

            return dictionary[ objective.DescriptionKey ];
        }

        return dictionary[ objective.Name ];
	}

    /// <summary>
    /// Throws if the key is missing, and fails before any language has been loaded.
    /// </summary>
    public string GetTranslation( string dictionaryKey )
    {
        return dictionary[ dictionaryKey ];
    }

    #endregion

}
