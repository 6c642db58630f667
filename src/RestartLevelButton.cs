// RestartLevelButton.cs

using UnityEngine;

public class RestartLevelButton : MonoBehaviour
{

	#region public event handlers
	void OnClick()
	{
		// Restarts the current level, then unloads the GamePausedPopup through PopupLoader.
		PlayerManager.instance.RestartCurrentLevel();
        PopupLoader.Instance.UnloadPopup<GamePausedPopup>();
	}
	#endregion

}
