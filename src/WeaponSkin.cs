/*
 * Asset data for one weapon skin: identifier, display name, price and currency type, icon texture
 * and in-game material names.
 */
using UnityEngine;

[System.Serializable]
public class WeaponSkin : ScriptableObject {
	public string uniqueKey = string.Empty;
	public string displayName = "a skin";
	public int Price = 0;
	public bool CurrencyTypeIsSoft = true;
	public bool countryBased;
	public string iconTextureName = string.Empty;
	public string inGameMaterialName = "materialName";
}
