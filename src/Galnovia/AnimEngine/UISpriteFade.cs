using UnityEngine;
using System.Collections;

namespace Galnovia.AnimEngine
{
	/// <summary>
	/// Fades the target sprite's alpha from 1 to 0 over animTime, one step a frame.
	/// </summary>
	class UISpriteFade : UIAnimation
	{
		[SerializeField]
		float animTime = 0.2f;

		protected Color colorBefore;

		protected UISprite sprite;

		public override void Play()
		{
			if(!isPlaying)
			{
				base.Play();
			
				sprite = animationTarget.GetComponent<UISprite>();
				// Original colour is kept so Kill and ResetColor can restore it.
				colorBefore =  sprite.color;

				gameObject.SetActive(true);

				// Started by name so StopCoroutine with the same string can stop it.
				StartCoroutine("ChangeAlphaCor");
			}
		}

		/// <summary>
		/// Each frame lowers alpha by that frame's share of animTime; example: 0.2 s at 30 fps gives
		/// 6 steps of about 0.17. Once alpha would fall below 0, the sprite is left at 0.
		/// </summary>
		IEnumerator ChangeAlphaCor()
		{
			float alpha = 1;
			while(alpha >= 0)
			{
				sprite.color = new Color(
					sprite.color.r, 
				    sprite.color.g, 
					sprite.color.b,
				    alpha);

				yield return null;
				alpha -= Time.deltaTime / animTime;
			}
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);

			OnAnimFinished();
		}

		public void ResetColor()
		{
			sprite.color = colorBefore;
		}

		public override void Kill()
		{
			base.Kill();
			
			StopCoroutine("ChangeAlphaCor");
			sprite.color = colorBefore;
		}
		
		public override void Pause()
		{
			base.Pause();
		}
		
		public override void Resume()
		{
			base.Resume();
		}

		public void SetAnimationParams(float animTime = 0.2f, GameObject animationTarget = null, float delay = 0, int numLoops = 0, bool playOnEnable = false)
		{	
			base.SetAnimationParams (animationTarget, delay, numLoops, playOnEnable);
			this.animTime = animTime;
		}
	}
}
