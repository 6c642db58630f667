/*
 * Counts down to the end of a promotion that starts at a given time and lasts a given number of
 * seconds, refreshing a label every half second in digital or labeled form. SetTimer stores the
 * settings and starts the update coroutine; when time runs out the label shows zero and the finish
 * callback runs once. Disabling or destroying the component stops the coroutine and drops the
 * callback, so a stopped timer does not fire it.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Timer that ungates promos after certain amount of time
/// </summary>
public class PromoTimer : MonoBehaviour
{
	public enum DisplayMode {
		digital,
		labeled
	}

	private Coroutine _timerCoroutine;
	private long _promotionStartTime;
	private int _promotionDuration;
	private UILabel _timeDisplay;
	private DisplayMode _displayMode;
	private string _prefix;
	private Action _onFinishedHandler;

	public void OnDisable()
	{
		KillTimerCoroutine();
		_onFinishedHandler = null;
	}

	public void OnDestroy()
	{
		KillTimerCoroutine();
		_onFinishedHandler = null;
	}
	
	public void SetTimer(long promotionStartTime, int promotionDuration, UILabel timeDisplay, DisplayMode mode, Action onFinished = null, string prefix = ""){
		_promotionStartTime = promotionStartTime;
		_promotionDuration = promotionDuration;
		_timeDisplay = timeDisplay;
		_displayMode = mode;
		_onFinishedHandler = onFinished;
		_prefix = prefix;
		// StartCoroutine runs UpdateTimer up to its first yield before returning, so the
		// KillTimerCoroutine call inside stops the previous timer before the new handle is stored
		// here.
		_timerCoroutine = StartCoroutine(UpdateTimer());
	}

	/// <summary>
	/// Stops the countdown without running the finish callback and blanks the label.
	/// </summary>
	public void KillTimer(){
		KillTimerCoroutine();
		if(_timeDisplay != null)
		_timeDisplay.text = string.Empty;
	}

	private IEnumerator UpdateTimer()
	{
		KillTimerCoroutine();
		long timeLeft;
		do
		{
			long currTime = DailyChallengeController.localTime;
			// Start 1000, duration 3600 and current time 1200 leave 3400 seconds, shown digitally
			// as "00:56:40".
			timeLeft = _promotionStartTime + _promotionDuration - currTime;
			if (timeLeft > 0)
			{
				DisplayTimeLeft(timeLeft);
			}
			else
			{
				DisplayTimeLeft(0);
			}
			yield return new WaitForSeconds(0.5f);
		} while (timeLeft > 0);
		// The loop exits only after a pass that displayed 0, so the label reads zero when the
		// callback runs.
		if (_onFinishedHandler != null)
			_onFinishedHandler();
		_timerCoroutine = null;
	}


	private void DisplayTimeLeft(long timeLeftSeconds)
	{
		if (_timeDisplay == null)
		{
			return;
		}
		// 5400 seconds show as "1h 30min" and 3400 seconds as "56min 40s".
		if (_displayMode == DisplayMode.labeled)
		{
			// Hours are shown from one full hour on (below it the minutes wrap at 60).
			if ( ((float)(timeLeftSeconds) / 60 / 60) >= 1){
				_timeDisplay.text = _prefix + string.Format("{00}", (timeLeftSeconds) / 3600) + "h " +
					 string.Format("{00}", ((timeLeftSeconds) / 60) % 60) + "min";
			}
			else
			{
				_timeDisplay.text = _prefix + string.Format("{00}", ((timeLeftSeconds) / 60) % 60) + "min " +
					string.Format("{00}", (timeLeftSeconds) % 60) + "s";
			}
		}
		else if (_displayMode == DisplayMode.digital)
		{
			// Hours are not wrapped, so 90000 seconds show as "25:00:00".
			_timeDisplay.text = _prefix + string.Format("{0:00}:{1:00}:{2:00}", (timeLeftSeconds) / 3600, ((timeLeftSeconds) / 60) % 60, (timeLeftSeconds) % 60);
		}
	}

	private void KillTimerCoroutine(){
		if (_timerCoroutine != null)
		StopCoroutine(_timerCoroutine);
		_timerCoroutine = null;
	}
}
