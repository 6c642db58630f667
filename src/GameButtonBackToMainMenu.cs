/*
 * On click, returns to the main menu by calling ExitToMainMenu(false).
 */
using UnityEngine;

public class GameButtonBackToMainMenu : MonoBehaviour
{
	private void OnClick()
	{
		PlayerManager.instance.ExitToMainMenu(false);
	}
}
