/*
 * Shakes the target through a Shake component, fetched or added with SafeComponent on each Play
 * and started with strength and duration. Pause and Resume disable and re-enable that component,
 * and Kill resets it. OnFinished is forwarded to the Shake only if it is set when Play is called.
 */
using UnityEngine;
using UnityHelpers;

namespace Galnovia.AnimEngine
{
	class UIShakeAnim : UIAnimation
	{
		[SerializeField]
		float duration = 0.2f;
		
		
		[SerializeField]
		float strength = 5;
		
		Shake shake;
		
		public override void Play()
		{
			base.Play();
			
			shake = animationTarget.gameObject.SafeComponent<Shake>();
			
			shake.StartShake(strength, duration);
			if(OnFinished != null){
				shake.OnFinished = delegate {OnFinished.Invoke(); };
			}
		}

		public override void Kill()
		{
			base.Kill();
			shake.Reset();
		}
		
		public override void Pause()
		{
			base.Pause();
			shake.enabled = false;
		}
		
		public override void Resume()
		{
			base.Resume();
			shake.enabled = true;
		}

		public void SetAnimationParams(float strength = 5, float duration = 0.2f, GameObject animationTarget = null, float delay = 0, int numLoops = 0, bool playOnEnable = false)
		{
			
			base.SetAnimationParams (animationTarget, delay, numLoops, playOnEnable);
			this.strength = strength;
			this.duration = duration;
		}
	}
}
