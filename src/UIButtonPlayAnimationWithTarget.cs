/*
 * Plays the base animation, but first may ask a named method on a named component which object to
 * animate. If the returned object has an Animation, that Animation replaces target for this one
 * call and target is restored afterwards. A returned object without one is only activated. A null
 * result or incomplete settings fall back to the normal play, and the panel holding target is
 * refreshed at the end.
 */
using System.Reflection;
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Play Animation With Target")]
public class UIButtonPlayAnimationWithTarget : UIPlayAnimation
{
	public GameObject invocationTarget;
	public string invocationName;

	public string componentName; 
	public GameObject param;
	
	public override void Play( bool forward, bool onlyIfDifferent )
	{
		if (invocationTarget != null && invocationName != null && componentName != null)
		{
			Component comp = invocationTarget.GetComponent(componentName);
			MethodInfo mi = comp.GetType().GetMethod(invocationName);

			GameObject go = (GameObject) (param ? mi.Invoke(comp, new object[] { param}) : mi.Invoke(comp, null));

			if (go != null)
			{
				var animation = go.GetComponent<Animation>();

				if (animation != null)
				{
					var prevAnimation = target; 
					target = animation;

					base.Play(forward, onlyIfDifferent);

					target = prevAnimation;
				}
				else 
				{
					go.SetActive(true);
				}
			}
			else 
			{
				base.Play(forward, onlyIfDifferent);
			}
		}
		else 
		{
			base.Play(forward, onlyIfDifferent);
		}

		//ensure panel refresh
		if (target != null)
			NGUIHelpers.RefreshPanelForGameObject( target.gameObject );
	}
}
