/*
 * Shows one daily-task description at a time in an animated popup and queues any description that
 * arrives while another is on screen. Show sets the label and fires the "Show" trigger. Animation
 * events then call OnShowAnimFinished, PlayTaskCompletedSoundAnimevent and OnHideAnimFinished. The
 * outro handler hides the object, reports the close, clears isShowing and then shows the oldest
 * queued description. Hide does nothing, so the popup closes only when the animation finishes.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class DailyTasksNotificationPopup : AbstractPopup
{
	public UILabel descriptionLabel;

	private AudioSource taskCompletedSound;

	private readonly int showAnimHash = Animator.StringToHash("Show");

	private Animator animator;

	private LinkedList<string> queue = new LinkedList<string>();

	private bool isShowing;

	private void Awake()
	{
		animator = GetComponent<Animator>();
		taskCompletedSound = GetComponent<AudioSource>();
	}

	public void Show(string description)
	{
		// When the base Show(false) returns false, the description is dropped rather than queued.
		if (!Show(false))
		{
			return;
		}
		if (!isShowing)
		{
			isShowing = true;
			descriptionLabel.text = description;
			base.gameObject.SetActive(true);
			NGUIHelpers.RefreshPanelForGameObject(base.gameObject);
			animator.SetTrigger(showAnimHash);
		}
		else
		{
			queue.AddLast(description);
		}
	}

	public override void Hide()
	{
	}

	public void OnShowAnimFinished()
	{
		OnIntroFinish();
	}

	public void OnHideAnimFinished()
	{
		OnOutroFinish();
	}

	public void PlayTaskCompletedSoundAnimevent()
	{
		taskCompletedSound.Play();
	}

	protected override void OnIntroFinish()
	{
		ReportPopupToAnalytics(GetType().Name);
	}

	protected override void OnOutroFinish()
	{
		base.gameObject.SetActive(false);
		NGUIHelpers.RefreshPanelForGameObject(base.gameObject);
		ReportPopupClosedToAnalytics(GetType().Name);
		UnregisterThisPopupDisplayed();
		ShowQueuedPopupIfNeeded();
		// isShowing must be cleared before the queued description is shown; otherwise Show would
		// put it straight back into the queue. RemoveFirst then drops the entry that was just
		// displayed.
		isShowing = false;
		if (queue.Count > 0)
		{
			string description = queue.First.Value;
			Show(description);
			queue.RemoveFirst();
		}
	}
}
