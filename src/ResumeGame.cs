/*
 * Hides the pause screen on click and ignores further clicks until a delayed unlock runs 0.1 s
 * later.
 */
using UnityEngine;
using UnityHelpers;

public class ResumeGame : MonoBehaviour 
{
	private int locked = 0;
	
	#region public event handlers
	void OnClick()
	{
		if(locked == 0)
		{
			PlayerManager.instance.HidePause();
			Lock();
			Delayed.Call(0.1f, Unlock);
		}

	}
	#endregion
	
	void Lock()
	{
		locked++;
	}
	
	void Unlock()
	{
		locked--;
	}
}
