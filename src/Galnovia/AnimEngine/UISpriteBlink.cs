/*
 * Tweens the sprite colour from fromColor to the sprite's own colour using a TweenColor on the
 * target. The tween is created on first play and destroyed when it finishes, so the next play
 * builds a new one from the sprite's current colour. Kill clears the finish callback and rewinds
 * the tween. When playOnClick is set, a click plays it.
 */
using UnityEngine;
using UnityHelpers;

namespace Galnovia.AnimEngine
{
	[RequireComponent(typeof(UISprite))]
	class UISpriteBlink : UIAnimation
	{
		[SerializeField]
		float blinkDuration = 0.3f;

		[SerializeField]
		Color fromColor = Color.white;

		[SerializeField]
		AnimationCurve animCurve;

		[SerializeField]
		bool playOnClick = false;
		
		TweenColor tween;


		void OnClick() {  
			if(playOnClick){
				Play();
			}
		}
		
		public override void Play()
		{
			base.Play();
			if(tween == null)
			{
				tween = animationTarget.SafeComponent<TweenColor>();
				tween.duration = blinkDuration;
				tween.from = fromColor;
				tween.to = animationTarget.GetComponent<UISprite>().color;
				if(animCurve != null){
					tween.animationCurve = animCurve;
				}
			}
			// Set on every play, as Kill clears it from the kept tween.
			tween.onFinished.Clear();
			tween.SetOnFinished(OnAnimFinished);

			if(delay > 0){
				// Delay is only written when positive, so a kept tween retains an earlier delay.
				tween.delay = delay;
			}
			
			tween.PlayForward();
		}

		protected override void OnAnimFinished ()
		{
			base.OnAnimFinished ();
			Destroy(tween);
		}

		public override void Pause()
		{
			base.Pause();
		}
		
		public override void Resume()
		{
			base.Resume();
		}
		
		public override void Kill()
		{
			base.Kill();
			
			if(tween != null){
				tween.onFinished.Clear();
				tween.ResetToBeginning();
			}

		}

	}
}
