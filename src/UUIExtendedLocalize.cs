/*
 * Localizes the text of the UI component on the same object. OnLocalize looks up key, replaces
 * each {name} placeholder from the localization table or from the per-instance special keys, and
 * writes the result to a UILabel, a UIText and a Text if each is present. It runs in Start and
 * again whenever SetKey or SetSpecialValue changes its inputs. The value setter is a separate path
 * that writes raw text to a label, to an input's default text or to a sprite name.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class UUIExtendedLocalize : MonoBehaviour
{
	private DictionaryStringString specialKeys = new DictionaryStringString();

	public bool Shrink;

	private int currentcharactersCountToShrink;

	private int currentFonSizeToShrink;

	public string key;

	private string prefixToAdd;

	private string sufixToAdd;

	private Text currentText;

	/// <summary>
	/// Lazy match of braces with at least one character between them, so "{a}{b}" yields two
	/// matches and innerKey is never empty.
	/// </summary>
	private const string pattern = "\\{.+?\\}";

	protected bool mStarted;

	public bool HasSpecialKey(string key)
	{
		return specialKeys.HasSpecialKey(key);
	}

	public string GetSpecialKeyValue(string key)
	{
		return specialKeys.GetSpecialKeyValue(key);
	}

	public void SetSpecialKeyValue(string key, string value)
	{
		specialKeys.SetSpecialKeyValue(key, value);
	}

	public void SetKey(string newKey)
	{
		key = newKey;
		OnLocalize();
	}

	public string value
	{
		set
		{
			// Empty values are ignored. When the label belongs to a UIInput, the value goes to
			// defaultText, so the placeholder changes and the typed text does not.
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			UIWidget component = GetComponent<UIWidget>();
			UILabel label = component as UILabel;
			UISprite sprite = component as UISprite;
			if (label != null)
			{
				UIInput input = NGUITools.FindInParents<UIInput>(label.gameObject);
				if (input != null && input.label == label)
				{
					input.defaultText = value;
				}
				else
				{
					label.text = value;
				}
			}
			else if (sprite != null)
			{
				sprite.spriteName = value;
				sprite.MakePixelPerfect();
			}
		}
	}

	private void Start()
	{
		mStarted = true;
		OnLocalize();
	}

	public void SetSpecialValue(string key, string value)
	{
		SetSpecialKeyValue(key, value);
		OnLocalize();
	}

	public void OnLocalize()
	{
		Text component = GetComponent<Text>();
		currentText = component;
		if (component != null)
		{
			currentcharactersCountToShrink = component.text.Length;
			currentFonSizeToShrink = component.fontSize;
		}
		UIWidget widget = GetComponent<UIWidget>();
		UILabel label = widget as UILabel;
		UIText uiText = GetComponent<UIText>();
		// With no key set, the label's current text becomes the key and stays stored, so later
		// calls look up that same key rather than the already translated text.
		if (string.IsNullOrEmpty(key) && label != null)
		{
			key = label.text;
		}
		string input = string.Empty;
		if (!string.IsNullOrEmpty(key))
		{
			string localized = Localization.Get(key, true);
			// A null from Localization.Get stops the update and leaves the existing text
			// untouched.
			if (localized == null)
			{
				return;
			}
			input = localized;
		}
		// For each placeholder, a localization entry wins over a special key. A special key's own
		// placeholders are resolved one level deep from localization only. An unknown name
		// starting with _ is removed, and any other unknown placeholder stays as written. Replace
		// swaps every occurrence, so repeated placeholders are all handled on the first match.
		MatchCollection matchCollection = Regex.Matches(input, pattern);
		foreach (Match match in matchCollection)
		{
			string innerKey = match.Value;
			innerKey = innerKey.Replace("{", string.Empty);
			innerKey = innerKey.Replace("}", string.Empty);
			if (Localization.Exists(innerKey))
			{
				input = input.Replace(match.Value, Localization.Get(innerKey, true));
			}
			else if (specialKeys.HasSpecialKey(innerKey))
			{
				string specialKeyValue = specialKeys.GetSpecialKeyValue(innerKey);
				MatchCollection nestedMatches = Regex.Matches(specialKeyValue, pattern);
				if (nestedMatches.Count == 0)
				{
					input = input.Replace(match.Value, specialKeyValue);
					continue;
				}
				foreach (Match nestedMatch in nestedMatches)
				{
					string nestedKey = nestedMatch.Value.Replace("{", string.Empty).Replace("}", string.Empty);
					specialKeyValue = specialKeyValue.Replace(nestedMatch.Value, Localization.Get(nestedKey, true));
				}
				input = input.Replace(match.Value, specialKeyValue);
			}
			else if (innerKey[0] == '_')
			{
				input = input.Replace(match.Value, string.Empty);
			}
		}
		if (!string.IsNullOrEmpty(prefixToAdd) || !string.IsNullOrEmpty(sufixToAdd))
		{
			input = prefixToAdd + input + sufixToAdd;
		}
		// An empty result leaves the components unchanged, so a missing key does not blank out the
		// text.
		if (string.IsNullOrEmpty(input))
		{
			return;
		}
		if (label != null)
		{
			label.text = input;
		}
		if (uiText != null)
		{
			uiText.text = input;
		}
		if (component != null)
		{
			component.text = input;
		}
	}
}
