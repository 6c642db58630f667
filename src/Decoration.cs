/*
 * Shows or hides content on each Toggle, starting shown when toggledOnStart is set; hiding goes
 * through AlphaIntro.Hide when content has that component and deactivates it directly otherwise.
 */
using UnityEngine;

public class Decoration : MonoBehaviour
{
	public GameObject content;
	public bool toggledOnStart;
	bool toggled;

	public void Start() {
		if(toggledOnStart) {
			Toggle();
		}
	}
	
	public void Toggle() {
		toggled = !toggled;
		
		if(!toggled) {
			if((bool) content.GetComponent<AlphaIntro>()) {
				content.GetComponent<AlphaIntro>().Hide();
			}
			else {
				content.SetActive(toggled);
			}
		}
		else {
			content.SetActive(toggled);
		}
	}
}
