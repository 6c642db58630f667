/*
 * Keeps one object active per stored ID. Awake activates this object only when the value under
 * PersistantStoreKeyName equals ID, first storing and saving DefaultSelectedID if the key is
 * missing. Enabling the object stores its own ID unencrypted and saves it.
 */
using System;
using Galnovia;
using UnityEngine;

/// <summary>
/// Enables it's containing object only if the state in PlayerPrefs matches the ID
/// </summary>
public class PersistentActive : MonoBehaviour 
{
	public int ID;
	public int DefaultSelectedID;
	public string PersistantStoreKeyName = String.Empty;

	void Awake()
	{
		int storedID; 
		
		if (PersistentData.HasKey(PersistantStoreKeyName))
        {
			storedID = PersistentData.GetInt(PersistantStoreKeyName, 0, PersistentData.StartTrackMode.notEncrypted);
        }
        else
        {
			storedID = DefaultSelectedID;
            PersistentData.SetInt(PersistantStoreKeyName, DefaultSelectedID, encrypt:false);
            PersistentData.Save();
        }
		
		gameObject.SetActive(storedID == ID);
	}
    
    void OnEnable()
	{
		PersistentData.SetInt(PersistantStoreKeyName, ID, encrypt:false);
		PersistentData.Save();
	}
}
