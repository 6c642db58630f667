/*
 * Plays an impact effect on enable or when Impact is called: the object starts at three times its
 * scale and eases down to its original size in 0.2 seconds while its sprite fades in, then a shake
 * runs and listed objects are activated with their panels faded in. Start caches the original
 * scale, the first UISprite or UITexture child and an optional Shake only once. OnEnable calls
 * Start itself so these exist before the first impact. currentActions holds the running tweens so
 * a new impact aborts them first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

public class UISpriteImpact : MonoBehaviour
{
	public bool onEnable = true;
	UIWidget sprite;
	Shake shake;
	public AudioClip[] playAtImpactStart;

	public GameObject[] enableAtImpactEnd;

	bool started;

	List<UnityHelpers.Action> currentActions = new List<UnityHelpers.Action>();

	public float onEnableDelay;

	Vector3 originalLocalScale = Vector3.one;
	void Start()
	{
		if (!started) 
		{
			started = true;
			// Scale is captured once, before any delayed enable zeroes it.
			originalLocalScale = transform.localScale;
			sprite = gameObject.FindGameObjectWithComponentInChilds<UISprite>();
			if (sprite == null) 
			{
				sprite = gameObject.FindGameObjectWithComponentInChilds<UITexture>();
			}
			shake = GetComponent<Shake>();
		}
	}

	void OnEnable()
	{
		Start();
        if (onEnable)
        {
            
            // With a delay, the object is kept invisible at zero scale and zero sprite alpha until
            // Impact runs.
            if (onEnableDelay > 0f)
            {
                if (sprite != null)
                {
                    sprite.alpha = 0f;
                }
                gameObject.transform.localScale = Vector3.zero;
				

                Delayed.Call(onEnableDelay, Impact);
            }
            else
            {
                Impact();
            }
        }
	}

	public void Impact()
	{
		// Aborting running tweens lets their onAbort handlers below put alpha and scale back
		// before the new impact begins.
		if (currentActions.Count > 0) 
		{
			foreach(var action in currentActions)
			{
				if (action != null)
				{
					action.Abort();
				}
			}
			currentActions.Clear();
		}
		FadeUISpriteTo fadeAction = null;
		if (sprite != null) 
		{
			sprite.alpha = 0f;
			fadeAction = new FadeUISpriteTo(1f, 0.2f);
			fadeAction.onAbort = () => 
			{
				sprite.alpha = 1f;
			};
		}

		// For an original scale of 1 the object starts at 3 and eases exponentially to 1 over 0.2
		// seconds, so most of the shrink happens near the end.
		transform.localScale = originalLocalScale * 3f;
        var scaleAction = new ScaleTo(originalLocalScale, 0.2f);
        var scaleActionEased = new EaseExponentialIn(scaleAction);
        scaleActionEased.onAbort = () =>
        {
            transform.localScale = originalLocalScale;
        };
		var callAction = new Call(()=> {
			if (shake != null) 
			{
				// Uses the shake's default strength 5 and duration 0.2.
				shake.StartShake();
			}
			// Clearing here means an impact that has already finished leaves nothing for the next
			// one to abort.
			currentActions.Clear();
			if (enableAtImpactEnd != null)
            {
				foreach(var a in enableAtImpactEnd)
                {
					if (a != null)
                    {
						a.SetActive(true);
						UIPanel panel = a.GetComponent<UIPanel>();
						if (panel != null)
                        {
							// Panels on activated objects start transparent and fade to full over
							// 0.3 seconds.
							panel.alpha = 0f;
							FadeUIPanelTo fade = new FadeUIPanelTo(1f, 0.3f);
							fade.Start(a);
						}
					}
				}
			}
		});
		var seq = new Sequence(scaleActionEased, callAction);
		if (fadeAction != null) 
		{
			currentActions.Add(fadeAction);
		}
		currentActions.Add(seq);
		if (fadeAction != null) 
		{
			fadeAction.Start(sprite.gameObject);
		}
		seq.Start(gameObject);
		if (playAtImpactStart != null) 
		{
			foreach(var clip in playAtImpactStart)
			{
				// Every clip plays when the impact starts, not when it ends.
				NGUITools.PlaySound(clip);
			}
		}
	}
}
