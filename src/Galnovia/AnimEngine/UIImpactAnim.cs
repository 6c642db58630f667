/*
 * Gives the target a punch-style impact on its scale, its local z, or both, through LeanTween. In
 * forward mode the value jumps to impactSize times its current value and tweens back to the saved
 * original. In reverse mode it tweens toward the multiplied value, and on completion restores the
 * saved scale and z. Play is ignored while already playing, and Kill cancels the tween and
 * restores the saved values.
 */
using UnityEngine;
using UnityHelpers;

namespace Galnovia.AnimEngine
{
	class UIImpactAnim : UIAnimation
	{

		[SerializeField]
		float impactSize = 3;

		[SerializeField]
		float animTime = 0.2f;

		[SerializeField]
		bool animScale = true;
		
		[SerializeField]
		bool animPosition = false;

		[SerializeField]
		bool reverse = false;

		/// <summary>
		/// Holds the last tween created; when both scale and position animate, only the position
		/// tween is kept here for punch type, pause and completion.
		/// </summary>
		protected LTDescr tween;


		Vector3 scaleBeforeTween;
		float positionZBeforeTween;

		public override void Play()
		{

			// Calling Play again mid-animation leaves the running tween untouched.
			if(!isPlaying)
			{
				// Must run first so that animationTarget is set before it is read below.
				base.Play();

				// These saved values are what Kill and the reverse completion restore.
				scaleBeforeTween = animationTarget.transform.localScale;
				positionZBeforeTween = animationTarget.transform.localPosition.z;
				

				if(!reverse){
	
					if(animScale){
					
						// Example: scale (1,1,1) with impactSize 3 is set to (3,3,3) and tweened
						// back to (1,1,1) over animTime.
						animationTarget.transform.localScale = new Vector3(animationTarget.transform.localScale.x * impactSize, animationTarget.transform.localScale.y * impactSize, animationTarget.transform.localScale.z * impactSize);
						tween = LeanTween.scale(animationTarget, scaleBeforeTween, animTime);
					}
					if(animPosition){
						// Only z is scaled, so a target at z = 0 does not move.
						animationTarget.transform.localPosition = new Vector3(animationTarget.transform.localPosition.x, animationTarget.transform.localPosition.y, animationTarget.transform.localPosition.z * impactSize);
						tween = LeanTween.moveLocalZ(animationTarget, positionZBeforeTween, animTime);
					}

				}else{

					if(animScale){

						Vector3 newScale = new Vector3(animationTarget.transform.localScale.x * impactSize, animationTarget.transform.localScale.y * impactSize, 
						                               animationTarget.transform.localScale.z * impactSize);
						tween = LeanTween.scale(animationTarget, newScale, animTime);
					}
					if(animPosition){
						Vector3 newPosition = new Vector3(animationTarget.transform.localPosition.x, 
						                                  animationTarget.transform.localPosition.y, animationTarget.transform.localPosition.z * impactSize);
						tween = LeanTween.moveLocalZ(animationTarget, newPosition.z, animTime);
					}

				}

				tween.tweenType = LeanTweenType.punch;

				if(!reverse){
					tween.onComplete = delegate { OnAnimFinished(); };
				}else {
					// Reverse completion restores both scale and z, even when only one of them was
					// animated.
					tween.onComplete = delegate { 
						animationTarget.transform.localPosition = new Vector3(animationTarget.transform.localPosition.x, 
					                                                      animationTarget.transform.localPosition.y, positionZBeforeTween);
						animationTarget.transform.localScale = scaleBeforeTween;
						OnAnimFinished(); 
					};
				}


			}
		}


		public override void Kill()
		{
			base.Kill();

			tween.cancel();
			animationTarget.transform.localScale = scaleBeforeTween;
			animationTarget.transform.localPosition = new Vector3(animationTarget.transform.localPosition.x, 
			                                                      animationTarget.transform.localPosition.y, positionZBeforeTween);
		}

		public override void Pause()
		{
			base.Pause();
			tween.pause();
		}

		public override void Resume()
		{
			base.Resume();
			tween.resume();
		}

		/// <summary>
		/// Sets size and time only, keeping the current scale, position and reverse flags.
		/// </summary>
		public void SetAnimationParams( float impactSize = 3, float animTime = 0.2f, GameObject animationTarget = null, float delay = 0, int numLoops = 0, bool playOnEnable = false)
		{	
			SetAnimationParams(animationTarget, delay, numLoops, playOnEnable);

			this.impactSize = impactSize;
			this.animTime = animTime;
		}

		/// <summary>
		/// Full overload that also chooses which properties animate and the direction.
		/// </summary>
		public void SetAnimationParams( float impactSize = 3, float animTime = 0.2f, bool animPosition = false, bool animScale = true, GameObject animationTarget = null, float delay = 0, int numLoops = 0, bool playOnEnable = false, bool reverse = false)
		{	
			SetAnimationParams(animationTarget, delay, numLoops, playOnEnable);
			
			this.impactSize = impactSize;
			this.animTime = animTime;
			this.animPosition = animPosition;
			this.animScale = animScale;
			this.reverse = reverse;
		}
	}
}
