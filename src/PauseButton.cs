/*
 * Opens the pause screen on click and then ignores clicks until a delayed unlock runs 0.1 s later.
 * The LockGameHUD and UnlockGameHUD events add and remove further locks, and they are only
 * registered while the component is enabled.
 */
using UnityHelpers;
using UnityEngine;

/// <summary>
/// Toggles between pausing and resuming the game.
/// </summary>
public class PauseButton : MonoBehaviour 
{
	private int locked = 0;	
	
	#region public event handlers

	void OnClick()
	{
		if(locked == 0)
		{
			PlayerManager.instance.ShowPause();
			Lock();
			Delayed.Call(0.1f, Unlock);
		}
	}
	
	#endregion
	
	#region Unity event handlers
	
	void OnEnable()
	{
		EvtBase<EvtDelegate>.Register("LockGameHUD", Lock);
		EvtBase<EvtDelegate>.Register("UnlockGameHUD", Unlock);		
	}
	
	void OnDisable()
	{
		EvtBase<EvtDelegate>.Unregister("LockGameHUD", Lock);
		EvtBase<EvtDelegate>.Unregister("UnlockGameHUD", Unlock);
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
