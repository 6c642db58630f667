/*
 * Plays an AnimationClip on the target's legacy Animation component, adding the component if it is
 * missing, forward or backward at a set speed. With numLoops above 0, Play runs a coroutine that
 * plays the clip that many times, waiting one clip length each time. Otherwise it plays once and
 * finishes after the state length plus 0.1 s. On finish the target is sampled at time 0 and
 * OnFinished fires. Pause sets the state speed to 0, and Resume restores the signed speed.
 */
using UnityEngine;
using System.Collections;


using Galnovia.AnimEngine;

using UnityHelpers;

public class UIClipAnimation : UIAnimation
{
	
	[SerializeField]
	protected AnimationClip clipToPlay;
	
	[SerializeField]
	protected float speed;
	
	[SerializeField]
	protected bool playBackwards;
	
	[SerializeField]
	protected bool playOnClick;


	public void SetAnimationParams(AnimationClip clipToPlay, GameObject animationTarget = null, float delay = 0, float speed = 1.0f, bool playBackwards = false, int numLoops = 0)
	{	
		this.clipToPlay = clipToPlay;
		this.speed = speed;
		this.playBackwards = playBackwards;
		
		base.SetAnimationParams (animationTarget, delay, numLoops, false);
	}
	
	void OnClick() { 
		if(clipToPlay != null && playOnClick){
			Play();
		}
	}

	public override void Play()
	{
		if(numLoops > 0)
		{
			StartCoroutine(LoopAnimation());
		}
		else
		{
			base.Play();

			// With no clip, OnFinished is invoked at once and nothing is played.
			if(clipToPlay != null)
			{
				PrepareAniamtion();
			}
			else
			{
				if(OnFinished != null){
					OnFinished.Invoke();
				}
				return;
			}

			gameObject.SetActive(true);

			// Started before the clip plays, and it reads the state length that PrepareAniamtion
			// has just registered.
			StartCoroutine(WaitTillAnimFinish());

			animationTarget.GetComponent<Animation>().Play(clipToPlay.name);
		}
	}
	
	/// <summary>
	/// Registers the clip under its own name on every call. Example: backwards with speed 1 and a 2
	/// s clip sets speed -1 and starts at time 2.
	/// </summary>
	void PrepareAniamtion(){

		if(animationTarget.GetComponent<Animation>() == null){
			animationTarget.SafeComponent<Animation>();
		}
		
		animationTarget.GetComponent<Animation>().AddClip(clipToPlay, clipToPlay.name);

		if(playBackwards){
			animationTarget.GetComponent<Animation>()[clipToPlay.name].speed = -speed;
			animationTarget.GetComponent<Animation>()[clipToPlay.name].time = clipToPlay.length;
		}else{
			animationTarget.GetComponent<Animation>()[clipToPlay.name].speed = speed;
			animationTarget.GetComponent<Animation>()[clipToPlay.name].time = 0;
		}
		
	}
	
	public override void Kill()
	{
		base.Kill();
	}	
	
	public override void Pause()
	{
		base.Pause();
		animationTarget.GetComponent<Animation>()[clipToPlay.name].speed = 0;
	}
	
	public override void Resume()
	{
		base.Resume();
		if(playBackwards){
			animationTarget.GetComponent<Animation>()[clipToPlay.name].speed = -speed;
		}else {
			animationTarget.GetComponent<Animation>()[clipToPlay.name].speed = speed;
		}
	}
	
	/// <summary>
	/// Asks the Animation component rather than the base flag.
	/// </summary>
	public override bool IsPlaying()
	{
		return animationTarget.GetComponent<Animation>().IsPlaying(clipToPlay.name);
	}

	/// <summary>
	/// With no clip this returns before base.Validate, so animationTarget is not defaulted on that
	/// path.
	/// </summary>
	protected override bool Validate ()
	{
		if(clipToPlay == null)
		{
			DDebug.Log("clipToPlay is not assigned in the inspector, " +
			          "the animation of " + gameObject + " will not be played" , LogTags.defaultTag);			
			return false;
		}
		
		return base.Validate ();
	}

	protected override void OnAnimFinished ()
	{
		// Sampling at time 0 puts the target back to the clip's first frame, even after a
		// backwards play.
		clipToPlay.SampleAnimation(animationTarget, 0);
		base.OnAnimFinished ();
	}

	/// <summary>
	/// Plays the clip numLoops times back to back, one clip length each, then finishes; the field
	/// is left as set for later plays.
	/// </summary>
	IEnumerator LoopAnimation() {
		base.Play();
		
		for (int i = 0; i < numLoops; i++) {
			PrepareAniamtion();
			animationTarget.GetComponent<Animation>().Play(clipToPlay.name);
			yield return new WaitForSeconds(clipToPlay.length);
		}
		
		OnAnimFinished();
	}
	
	IEnumerator WaitTillAnimFinish()
	{
		// AnimationState.length is the clip length regardless of speed. Example: a 1.5 s clip at
		// speed 2 still waits 1.6 s.
		yield return new WaitForSeconds(animationTarget.GetComponent<Animation>()[clipToPlay.name].length + 0.1f);
		OnAnimFinished();
	}



}
