/*
 * Plain container pairing a gear category with its item list, a scene parent object and a count of
 * loaded weapons; the constructor sets only category and parent.
 */
using UnityEngine;

public class GearItemsHolder
{
    public GearItem.GearItemCategory Category;

    public System.Collections.Generic.List<GearItem> items;

    public GameObject _weaponsParent;

    public int _countOfLoadedWeapons;

    public GearItemsHolder(GearItem.GearItemCategory category, GameObject parent)
    {
        Category = category;
        _weaponsParent = parent;
    }
}
