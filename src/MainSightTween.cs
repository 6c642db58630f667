/*
 * Keeps this object rotating around Z in an endless chain of random LeanTween rotations, which
 * Start begins with TweenLeft. Each step waits a random 0.05–0.2 s and then adds to the current
 * angle with cubic easing. TweenLeft adds 220–319 degrees times rotationScale over 0.75–1.1 s
 * times timeScale. TweenRight adds 90–149 degrees over 0.55–0.8 s. Each step's onComplete picks
 * the next step with even odds.
 */
using System;
using UnityEngine;

public class MainSightTween : MonoBehaviour
{
	public float rotationScale = 1f;

	public float timeScale = 1f;

	private void Start()
	{
		this.TweenLeft();
	}

	private void TweenLeft()
	{
		LTDescr ltdescr = LeanTween.rotateZ(base.gameObject, base.gameObject.transform.rotation.eulerAngles.z + this.rotationScale * (float)(220 + UnityEngine.Random.Range(0, 100)), this.timeScale * (0.7f + UnityEngine.Random.Range(0.05f, 0.4f)));
		ltdescr.setEase(LeanTweenType.easeInOutCubic);
		if (UnityEngine.Random.Range(0, 2) == 1)
		{
			ltdescr.onComplete = new Action(this.TweenRight);
		}
		else
		{
			ltdescr.onComplete = new Action(this.TweenLeft);
		}
		ltdescr.setDelay(UnityEngine.Random.Range(0.05f, 0.2f));
	}

	private void TweenRight()
	{
		LTDescr ltdescr = LeanTween.rotateZ(base.gameObject, base.gameObject.transform.rotation.eulerAngles.z + this.rotationScale * (float)(90 + UnityEngine.Random.Range(0, 60)), this.timeScale * (0.5f + UnityEngine.Random.Range(0.05f, 0.3f)));
		ltdescr.setEase(LeanTweenType.easeInOutCubic);
		if (UnityEngine.Random.Range(0, 2) == 1)
		{
			ltdescr.onComplete = new Action(this.TweenRight);
		}
		else
		{
			ltdescr.onComplete = new Action(this.TweenLeft);
		}
		ltdescr.setDelay(UnityEngine.Random.Range(0.05f, 0.2f));
	}
}
