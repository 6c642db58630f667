/*
 * Fades this object's UIWidget from transparent to opacity over 0.3 seconds each time it is
 * enabled, and on Hide can fade out before deactivating. Only one fade runs at a time: each new
 * fade and OnDisable abort the current sequence held in seq.
 */
using UnityEngine;
using UnityHelpers;

public class AlphaIntro : MonoBehaviour
{
	public float opacity = 1.0f;
	public bool fadeOutEnabled = false;

	private Sequence seq = null;

	private void OnEnable()
	{
		FadeTo();
	}

	private void OnDisable()
	{
		AbortAction();
	}

	private void FadeTo()
	{
		AbortAction();

		//materialize
		UIWidget widget = gameObject.GetComponent<UIWidget>();
		widget.alpha = 0.0f;

		FadeUIWidgetTo a2 = new FadeUIWidgetTo(opacity, 0.3f);
		Call c2 = new Call(() =>
		{
			// Clearing seq when the fade ends keeps AbortAction from aborting a sequence that has
			// already finished.
			seq = null;
		});

		seq = new Sequence(a2, c2);
		seq.Start(gameObject);
	}

	private void FadeOut()
	{
		AbortAction();

		FadeUIWidgetTo a2 = new FadeUIWidgetTo(0.0f, 0.3f);
		Call c2 = new Call(() =>
		{
			seq = null;
			gameObject.SetActive(false);
		});

		seq = new Sequence(a2, c2);
		seq.Start(gameObject);
	}

	public void Hide()
	{
		if (fadeOutEnabled)
		{
			FadeOut();
		} 
		else 
		{
			// Without fade-out, deactivation is immediate, and OnDisable aborts any fade-in still
			// running.
			gameObject.SetActive(false);
		}
	}

	public void AbortAction()
	{
		if (seq != null )
		{
			seq.Abort();
			seq = null;
		}
	}
}
