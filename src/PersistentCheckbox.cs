/*
 * Restores a UIToggle's checked state from a stored ID. Awake reads the value under
 * PersistantStoreKeyName, or stores and saves DefaultSelectedID when the key is absent. It then
 * checks the toggle only if that value equals ID, so checkboxes sharing one key each compare
 * against the same stored value.
 */
using System;
using Galnovia;
using UnityEngine;

/// <summary>
/// Adds persistence to the checkbox it is attached
/// </summary>
[RequireComponent(typeof(UIToggle))]
public class PersistentCheckbox : MonoBehaviour 
{
	private UIToggle _checkbox;
	public int ID;
	public int DefaultSelectedID;
	public string PersistantStoreKeyName = String.Empty;

	public void Awake()
	{
        _checkbox = GetComponent<UIToggle>();
        
        // handle starting state
		int storedID;
        if (PersistentData.HasKey(PersistantStoreKeyName))
        {
            storedID = PersistentData.GetInt(PersistantStoreKeyName, 0, PersistentData.StartTrackMode.notEncrypted);
        }
        else
        {
            storedID = DefaultSelectedID;
            PersistentData.SetInt(PersistantStoreKeyName, DefaultSelectedID, encrypt: true);
            PersistentData.Save();
        }
		
		_checkbox.startsActive = false;
        _checkbox.value = (storedID == ID); // Set the appropriate state
	}
    
    private void OnActivate(bool isActive)
    {
        // Only activation writes, so turning this toggle off leaves the stored ID unchanged.
        if(isActive)
        {
            PersistentData.SetInt(PersistantStoreKeyName, ID, encrypt: true);
			PersistentData.Save();
        }
    }
}
