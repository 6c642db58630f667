using UnityEngine;

/// <summary>
/// Asset holding pairs of fonts for two resolutions.
/// </summary>
[System.Serializable]
public class FontPair : ScriptableObject
{

	[SerializeField]
	public Pair[] pairs;
	[System.Serializable]
	public class Pair
	{
		public UIFont font;//for higher resolution fonts
		public UIFont fontMini;//for lower resolution fonts, planets
	}

}
