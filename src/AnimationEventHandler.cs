/*
 * Passes a trigger name on to the assigned Animator's SetTrigger.
 */
using UnityEngine;

public class AnimationEventHandler : MonoBehaviour 
{
	public Animator toTrigger;

	public void SetAnimTrigger(string triggerName)
	{
		toTrigger.SetTrigger(triggerName);
	}
}
