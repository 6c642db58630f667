/*
 * Base for UI animations. It holds the isPlaying flag, the shared parameters and the OnFinished
 * callback. Subclasses override Play, Kill, Pause and Resume and call the base version to keep the
 * flag right. Play runs Validate, which defaults the target to this GameObject and clamps negative
 * delay and loops to 0, so subclasses must call base.Play before using animationTarget. OnEnable
 * starts playback automatically when playOnEnable is set, after delay seconds if positive.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections;

namespace Galnovia.AnimEngine
{

	public abstract class UIAnimation : MonoBehaviour, IAnimation
	{
		protected GameObject animationTarget;

		[SerializeField]
		protected int numLoops;

		[SerializeField]
		protected float delay;

		[SerializeField]
		protected bool playOnEnable;

		/// <summary>
		/// A single public delegate, invoked by OnAnimFinished after the flag is cleared.
		/// </summary>
		public System.Action OnFinished;

		protected bool isPlaying;

		public virtual void Play()
		{
			Validate();
			isPlaying = true;
		}

		public virtual void Kill()
		{
			isPlaying = false;
		}

		public virtual void Pause()
		{
			isPlaying = false;
		}

		public virtual void Resume()
		{
			isPlaying = true;
		}

		public virtual bool IsPlaying()
		{
			return isPlaying;
		}

		protected virtual void OnEnable()
		{
			if(playOnEnable)
			{
				if(delay > 0){
					StartCoroutine(PlayDelayed(delay));
				}else {
					Play();
				}
			}
		}

		public virtual void SetAnimationParams(GameObject animationTarget = null, float delay = 0, int numLoops = 0, bool playOnEnable = false)
		{
			this.animationTarget = animationTarget;
			this.delay = delay;
			this.numLoops = numLoops;
			this.playOnEnable = playOnEnable;
		}

		protected virtual IEnumerator PlayDelayed(float delay)
		{
			yield return new WaitForSeconds(delay);
			Play();
		}

		/// <summary>
		/// Play discards this result, so a false return does not stop base playback.
		/// </summary>
		protected virtual bool Validate()
		{
			if(animationTarget == null){
				animationTarget = gameObject;
			}

			if(delay < 0){
				delay = 0;
			}

			if(numLoops < 0){
				numLoops = 0;
			}

			return true;
		}

		protected virtual void OnAnimFinished()
		{
			isPlaying = false;
			if(OnFinished != null){
				OnFinished.Invoke();
			}
		}
	}
}
