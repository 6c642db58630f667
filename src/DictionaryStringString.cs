/// <summary>
/// Stores string key-value pairs in a Unity-serializable list and finds them by a linear scan
/// comparing keys with ==. Lookups return true or the value of the first match, else false or null;
/// setting overwrites the first matching pair's value or appends a new pair.
/// </summary>
[System.Serializable]
public class DictionaryStringString
{
	[System.Serializable]
	public class DictionaryStringStringPair
	{
		public string Key = string.Empty;
		public string Value = string.Empty;
	}

	[UnityEngine.SerializeField]
	private System.Collections.Generic.List<DictionaryStringStringPair> contents
		= new System.Collections.Generic.List<DictionaryStringStringPair>();

	public bool HasSpecialKey(string key)
	{
		foreach (var pair in contents)
		{
			if (pair.Key == key)
				return true;
		}

		return false;
	}

	public string GetSpecialKeyValue(string key)
	{
		foreach (var pair in contents)
		{
			if (pair.Key == key)
				return pair.Value;
		}

		return null;
	}

	public void SetSpecialKeyValue(string key, string value)
	{
		foreach (var pair in contents)
		{
			if (pair.Key == key)
			{
				pair.Value = value;
				return;
			}

		}


		DictionaryStringStringPair newVal = new DictionaryStringStringPair()
		{
			Key = key,
			Value = value
		};

		contents.Add(newVal);

	}


}
