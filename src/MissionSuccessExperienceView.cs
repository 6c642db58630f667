/*
 * Shows rank, XP text and a progress bar after a mission, and animates the XP gain. InitializeView
 * sets the starting values. Each animate method dispatches an "AddedExp" event and starts two
 * coroutines side by side: one fills and flashes the bar, the other counts the XP label up. Only
 * the rank-up path fills the bar to 1 and runs a callback, once the label count ends.
 */
using System;
using System.Collections;
using UnityEngine;

public class MissionSuccessExperienceView : MonoBehaviour
{
    [SerializeField]
    private UIProgressBar _ProgressBar;

    [SerializeField]
    private UILabel _RankNameAndNumber;

    [SerializeField]
    private UILabel _ExpBeforeSlashAfter;

	private const string RANK_LOCALIZATION_KEY = "level";
	
	public void InitializeView(int currentRank, int currentXp, int nextRankXp, float progressBarValue)
	{
        // currentRank is displayed one higher, so rank 0 reads as the localized word followed by
        // 1.
        this._RankNameAndNumber.text = (Localization.Get(RANK_LOCALIZATION_KEY, true) + " " + (currentRank + 1));
        this._ExpBeforeSlashAfter.text = currentXp + " / " + nextRankXp;
        this._ProgressBar.value        = progressBarValue;
	}
	
	public void AnimateNoRankUp(int addedXp, float progressBarFrom, float progressBarTo, int beforeExp, int afterExp, int nextRankExp)
	{
		// Unity's overloaded equality makes this false for a destroyed view, so calls on it start
		// no coroutines.
		if (this != null)
		{
			this.AnimateExp(addedXp);
			base.StartCoroutine(this.AnimateProgressBarCor(progressBarFrom, progressBarTo));
			base.StartCoroutine(this.AnimateExperienceLabel(beforeExp, afterExp, nextRankExp, null));
		}
	}
	
	public void AnimateRankUp(int addedXp, float progressBarFrom, int beforeExp, int afterExp, int nextRankExp, Action onAnimated)
	{
		if (this != null)
		{
			this.AnimateExp(addedXp);
			base.StartCoroutine(this.AnimateProgressBarCor(progressBarFrom, 1f));
			base.StartCoroutine(this.AnimateExperienceLabel(beforeExp, afterExp, nextRankExp, onAnimated));
		}
	}

	public void AnimateExp(float addedXp)
	{
		Evt<float, float, float, float>.Dispatch("AddedExp", 0f, addedXp, 0.6f, 0.04f);
	}
	
	private IEnumerator AnimateExperienceLabel(int beforeExp, int afterExp, int nextRankExp, Action onAnimated = null)
	{
		// Counts from beforeExp to afterExp inclusive, one value every 0.05 s. A 100 XP gain shows
		// 101 values, taking about 5 s; the callback runs after the last one.
		while (beforeExp <= afterExp)
		{
			this._ExpBeforeSlashAfter.text = beforeExp + " / " + nextRankExp;
			beforeExp++;
			yield return new WaitForSeconds(0.05f);
		}
        if (onAnimated != null)
        {
            onAnimated();   
        }
		yield break;
	}

	private IEnumerator AnimateProgressBarCor(float animateFrom, float animateTo)
	{
		// The color is saved so the bar can step back to it later. Example: filling from 0.2 to
		// 0.5 takes about 31 steps, roughly 1.5 s.
		Color previousColor = this._ProgressBar.foregroundWidget.color;
		Color colorStep = new Color(0.05f, 0.05f, 0.05f);
		float i = animateFrom;
		while (i <= animateTo)
		{
			// Brightens every channel by 0.05 per step while filling.
			this._ProgressBar.foregroundWidget.color += colorStep;
			this._ProgressBar.value = i;
			yield return new WaitForSeconds(0.05f);
			i += 0.01f;
		}
		// After a 0.5 s pause, steps back down by the same amount until the color matches the
		// saved one, or for at most 100 steps.
		yield return new WaitForSeconds(0.5f);
		float j = 1f;
		while (j > 0f)
		{
			if (this._ProgressBar.foregroundWidget.color != previousColor)
			{
				this._ProgressBar.foregroundWidget.color -= colorStep;
			}
			else
			{
				break;
			}
			yield return new WaitForFixedUpdate();
			j -= 0.01f;
		}
		yield break;
	}
}
