using UnityEngine;

/// <summary>
/// UI-Element toggle that shows an on or an off icon.
/// </summary>
public class Toggle : MonoBehaviour 
{
	public GameObject iconOn;
	public GameObject iconOff;
	public bool isOn;
	
	public bool On {
		get { return isOn; }
		set {
			isOn = value;
			UpdateIcon ();
		}
	}

	void Start () 
	{
		// Without both icons the component removes itself so UpdateIcon never runs on null
		// objects.
		if (iconOn == null || iconOff == null)
		{
			Destroy (this);
			return;
		}

		UpdateIcon ();
	}

	/// <summary>
	/// Exactly one of the two icons is active at any time.
	/// </summary>
	public void UpdateIcon () 
	{
		if (isOn)
		{
			iconOn.SetActive (true); 
			iconOff.SetActive (false); 
		}
		else
		{
			iconOn.SetActive (false); 
			iconOff.SetActive (true); 
		}
	}
}
