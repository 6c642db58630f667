/*
 * Opens the main menu at the arsenalUI view when clicked.
 */
using UnityEngine;

public class SwtichSceneAndShowUpgrades : MonoBehaviour
{
    private string viewName = "arsenalUI";

    void OnClick()
	{
	    SceneLoader.Instance.LoadMainMenu(viewName, true);
    }
}
