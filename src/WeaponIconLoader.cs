/*
 * Requests icon textures for every skin of every available weapon, spread out over time. Awake
 * makes the newest instance ActiveInstance. LoadAll is a coroutine that caches the weapon list on
 * its first run, waits 0.025 s before each skin, and skips names that TextureLoader is already
 * loading.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeaponIconLoader : MonoBehaviour {

    public static WeaponIconLoader ActiveInstance { get; private set; }
    List<WeaponItem> _allWeapons;

    private void Awake()
    {
        ActiveInstance = this;
    }

    public IEnumerator LoadAll()
    {
        if (_allWeapons == null)
        {
            _allWeapons = EquipmentManager.Instance.GetAllAvailableWeapons();
        }

        //now load all weapon icons (itersate through all available weapons and all of 
        //their skins
        foreach (var weapon in _allWeapons)
        {
            // Null entries in the weapon list are skipped.
            if (weapon != null)
            {
                foreach (var skin in weapon.availableSkins)
                {
                    yield return new WaitForSeconds(0.025f);
                    if (!TextureLoader.ActiveInstance.LoadingTextures.Contains(skin.iconTextureName))
                        TextureLoader.ActiveInstance.LoadTexture(skin.iconTextureName, GameConsts.WEAPON_ICONS_BUNDLE_NAME); //load icon
                }    

            }
        }   
    }
}
