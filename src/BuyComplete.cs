/*
 * On enable, plays a one-shot width animation on the child named "sprite" and then deactivates
 * this object. The width grows from 0 to 391.4 in 0.2 seconds, then to 412 in 0.5 seconds, then to
 * 1236 in 0.2 seconds. A parallel sequence fades the sprite out during the last stretch.
 */
using UnityEngine;
using UnityHelpers;

public class BuyComplete : MonoBehaviour
{
	private void OnEnable()
	{
		float speed1 = 0.2f;
		float speed2 = 0.5f;
		float speed3 = 0.2f;

		GameObject sprite = gameObject.FindGameObjectWithNameInChilds("sprite");
		UISprite spriteComponent = sprite.GetComponent<UISprite>();
		// Alpha and width are reset on each enable, so the effect replays from the start.
		spriteComponent.alpha = 1.0f;
		spriteComponent.width = 0;
		UpdateValue a1 = new UpdateValue(0.0f, 391.4f, speed1, 
		                                 (float timeRate) => spriteComponent.width = (int)timeRate, false);
		UpdateValue a2 = new UpdateValue(391.4f, 412.0f, speed2, 
		                                 (float timeRate) => spriteComponent.width = (int)timeRate, false);
		UpdateValue a3 = new UpdateValue(412.0f, 1236.0f, speed3, 
		                                 (float timeRate) => spriteComponent.width = (int)timeRate, false);
		Call c2 = new Call(() =>
		{
			gameObject.SetActive(false);
		});
		Sequence seq = new Sequence(a1,  a2, a3, c2);
		seq.Start(gameObject);

		// A delay of speed1 + speed2 = 0.7 seconds starts the fade with the last width step; the
		// fade lasts half of speed3, 0.1 seconds, so the sprite is invisible before that step
		// ends.
		DelayTime d3 = new DelayTime(speed1 + speed2);
		FadeUISpriteTo a4 = new FadeUISpriteTo(0.0f, speed3 * 0.5f);
		Sequence seq2 = new Sequence(d3, a4);
		seq2.Start(sprite);
	}

	private void OnDisable()
	{
	}
}
