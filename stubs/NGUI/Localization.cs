// Stand-in for NGUI (Localization): the key-to-translations table (row "KEY" names the languages) and the current language.
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
    /// <summary>Each key's text per language, in the column order of the "KEY" row.</summary>
    public static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();

    /// <summary>Set once the game has loaded its translations.</summary>
    public static bool localizationHasBeenSet = false;

    /// <summary>Whether labels should use the system font instead of their bitmap font; nothing here sets it.</summary>
    public static bool useSystemFont = false;

    static string[] mLanguages;
    static string mLanguage;

    public static string[] knownLanguages
    {
        get
        {
            if (mLanguages != null) return mLanguages;
            string[] row;
            return mDictionary.TryGetValue("KEY", out row) ? row : null;
        }
        set { mLanguages = value; }
    }

    /// <summary>
    /// The current language, kept in PlayerPrefs ("Language"). Setting it tells every UI root's
    /// objects to localize again (OnLocalize).
    /// </summary>
    public static string language
    {
        get
        {
            if (string.IsNullOrEmpty(mLanguage)) mLanguage = PlayerPrefs.GetString("Language", "");
            return mLanguage;
        }
        set
        {
            if (mLanguage == value) return;
            mLanguage = value;
            PlayerPrefs.SetString("Language", value ?? "");
            foreach (UIRoot root in Object.FindObjectsOfType<UIRoot>())
                root.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
        }
    }

    static int LanguageIndex()
    {
        string lang = language;
        if (string.IsNullOrEmpty(lang)) return -1;
        string[] langs;
        if (!mDictionary.TryGetValue("KEY", out langs) || langs == null) langs = mLanguages;
        return langs != null ? System.Array.IndexOf(langs, lang) : -1;
    }

    /// <summary>The key's text in the current language, or the key itself when there is none.</summary>
    public static string Get(string key, bool warnIfMissing = true)
    {
        if (string.IsNullOrEmpty(key)) return key;
        string[] vals;
        if (mDictionary.TryGetValue(key, out vals) && vals != null)
        {
            int i = LanguageIndex();
            if (i >= 0 && i < vals.Length && vals[i] != null) return vals[i];
        }
        // warnIfMissing: NGUI warns in the editor only; a device build stays silent.
        return key;
    }

    public static bool Exists(string key)
    {
        return key != null && mDictionary.ContainsKey(key);
    }
}
