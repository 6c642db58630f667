/*
 * On the ShowHostageTutorial event, plays the Show animation and slows time to a quarter of normal
 * speed. The animation-end callback undoes the slowdown.
 */
using UnityEngine;

public class HostageTutorial : MonoBehaviour {
	
	private Animator animator;
	const string showEventName = "ShowHostageTutorial";
	const float timeScale = 0.25f;

	public BulletTimeItem bulletTime;
	
	int ShowReminderAnimHash;
	
	void Start ()
	{
		animator = GetComponent<Animator>();
		ShowReminderAnimHash = Animator.StringToHash("Show");
		EvtBase<EvtDelegate>.Register(showEventName, Show);
	}
	
	void OnDestroy ()
	{
		EvtBase<EvtDelegate>.Unregister(showEventName, Show);
	}
	
	void Show ()
	{
		PlayerManager.instance.dontPauseSlowMotionOnCutscenes = true;
		animator.SetBool(ShowReminderAnimHash, true);
		PlayerManager.instance.ApplyBulletTime(bulletTime);
		TimeScale.scale = timeScale;
		// The physics step is scaled along with time, so 0.02 becomes 0.005. OnEndedAnimEvent
		// divides it back, so each Show needs exactly one matching end call.
		Time.fixedDeltaTime *= timeScale;
	}
	
	public void OnEndedAnimEvent ()
	{
		PlayerManager.instance.dontPauseSlowMotionOnCutscenes = false;
		PlayerManager.instance.CancelSlowMotion();
		Time.fixedDeltaTime /= timeScale;
	}
}
