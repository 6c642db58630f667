/*
 * Merges a JSON file of language name → key → text into Localization.mDictionary. The row "KEY"
 * lists language names, and every other key maps to an array with one cell per language, in the
 * same order. After merging, the KEY row becomes the known languages, and the first one is chosen
 * if no language is set.
 */
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

public static class LocalizationExtension
{
    public const string jsonFileName = "BuildInLocalization";

    /// <summary>
    /// Does nothing when the resource is missing.
    /// </summary>
    public static void LoadJSONLocalization()
    {
        TextAsset textAsset = Resources.Load<TextAsset>(jsonFileName);

        if (textAsset != null) {
            LoadJSONLocalization(textAsset.text);
        }
    }

    public static void LoadJSONLocalization(string text)
    {
        Dictionary<string, object> deserialized = JsonReader.Deserialize<Dictionary<string, object>>(text);

        Dictionary<string, string[]> langDict = Localization.mDictionary;

        ExtendLocalization(langDict, deserialized);

        Localization.knownLanguages = langDict["KEY"];

        Localization.localizationHasBeenSet = true;

        if (string.IsNullOrEmpty(Localization.language)) {
            Localization.language = Localization.knownLanguages[0];
        }
    }

    private static void ExtendLocalization(Dictionary<string, string[]> dict, Dictionary<string, object> deserialized)
    {
        foreach (var item in deserialized) {
            string key = item.Key;

            // Skips empty names and a "restrictions" entry, matched case-insensitively.
            if (string.IsNullOrEmpty(key) || key.ToLower() == "restrictions") {
                continue;
            }

            var languageKeys = item.Value as Dictionary<string, object>;

            ExtendLanguage(dict, key, languageKeys);
        }
    }

    private static void ExtendLanguage(Dictionary<string, string[]> dict, string languageName, Dictionary<string, object> languageKeys)
    {
        // Finds this language's column in the KEY row, appending a new column when the language is
        // absent.
        int languageIndex = -1;
        string[] languages = null;

        if (dict.TryGetValue("KEY", out languages)) {
            for (int i = 0; i < languages.Length; i++) {
                if (languages[i] == languageName) {
                    languageIndex = i;
                    break;
                }
            }

            if (languageIndex == -1) {
                System.Array.Resize(ref languages, languages.Length + 1);
                dict["KEY"] = languages;
                languageIndex = languages.Length - 1;
                languages[languageIndex] = languageName;
            }
        } else {
            languages = new string[1];
            languageIndex = 0;
            languages[languageIndex] = languageName;
            dict.Add("KEY", languages);
        }

        int languagesCount = languages.Length;

        List<string> keys = new List<string>(dict.Count);

        foreach (var item in dict) {
            keys.Add(item.Key);
        }


        // Keys are copied first so rows can be replaced during the loop. Every shorter row is
        // grown to the column count, and its new cell is filled with the key as fallback text;
        // e.g. HELLO [Hi, Czesc] becomes [Hi, Czesc, HELLO] when a third language is added.
        foreach (var key in keys) {
            string[] values = dict[key];

            if (values.Length < languagesCount) {
                System.Array.Resize(ref values, languagesCount);
                values[languagesCount - 1] = key;
                dict[key] = values;
            }
        }

        foreach (var item in languageKeys) {
            string key = item.Key;
            string value = item.Value.ToString();

            // Existing key: only this language's cell is overwritten.
            if (dict.ContainsKey(key)) {
                var values = dict[key];
                values[languageIndex] = ParseValue(value);
            } else {
                // New key: other languages show the key itself until they supply text.
                string[] values = new string[languagesCount];
                //init to avoid null reference
                for (int i = 0; i < languagesCount; i++) {
                    values[i] = key;
                }

                values[languageIndex] = ParseValue(value);

                dict.Add(key, values);
            }
        }
    }

    /// <summary>
    /// Turns a literal backslash-n into a newline and a backslash-quote into a quote.
    /// </summary>
    private static string ParseValue(string value)
    {
        return value.Replace("\\n", "\n").Replace("\\\"", "\"");
    }
}
