/*
 * Holds a list of gear item assets and finds one by its itemKey with a linear scan.
 */
using UnityEngine;
using System.Collections.Generic;

public class GearItemCollection : ScriptableObject 
{
	public List<GearItem> items = new List<GearItem>();

	public GearItem GetByName(string name)
	{
		int gearIndex = GetGearIndex(name);
		if(gearIndex < 0)
		{
			return null;
		}
        
		return items[gearIndex];
	}
    
    /// <summary>
    /// Returns the index of the first item whose itemKey equals name, or -1 when none matches,
    /// which GetByName turns into null.
    /// </summary>
    public int GetGearIndex(string name)
    {
        int count = items.Count;
        for(int i = 0; i < count; ++i)
        {
            if(name == items[i].itemKey)
            {
                return i;
            }
        }
        return -1;
    }
}
