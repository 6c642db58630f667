/*
 * Each frame shows either the countdown to the next star bonus or, once it runs out or unlockBox
 * forces it, a "n / 20" counter of stars in the box. During the countdown the timer panel stays
 * shown and the icon desaturated. On expiry the panel is hidden once and the icon saturated, and
 * the glow turns on only when the box holds 20 or more stars.
 */
using UnityEngine;

public class ClockStarBonus : MonoBehaviour {
    public UILabel timer;
    public UILabel starsCounter;

	public AlphaIntro timerPanel;

	private bool _isEndTime;
	public static bool unlockBox;
	public static ClockStarBonus Instance;
	private bool timerWasVisible = true;

	void Awake () {
		Instance = this;
	}

	void Start () {
        UpdateStarCounter();
	}

	void Update () {
		var remainingSeconds = StarBonusTimeManager.TimeUntilNextBonus;
		if (unlockBox) {
			remainingSeconds = 0;
		}
		if (remainingSeconds > 0) {
			_isEndTime = false;

			// With integer division, 3725 s gives hour 1, min 2, sec 5, shown as 01:02; below one
			// hour the label switches to minutes and seconds.
			var hour = remainingSeconds / 60 / 60;
			var min = remainingSeconds / 60 - (hour * 60);
			var sec = remainingSeconds - (min * 60) - (hour * 60 * 60);

			timerPanel.gameObject.SetActive (true);
			timerWasVisible = true;

			if (hour > 0) {
                timer.text = hour.ToString("00") + ":" + min.ToString("00");
            } else {
                timer.text = min.ToString("00") + ":" + sec.ToString("00");
            }
			starsCounter.text = string.Empty;
			GlowStarBonus.isGlow = false;
			IconStarBonus.Desaturate ();
		} else {
			EndTime ();
		}
	}

    public void UpdateStarCounter() {
		var remainingSeconds = StarBonusTimeManager.TimeUntilNextBonus;
		if (remainingSeconds <= 0) {
			EndTime ();
		}
    }

	private void EndTime () {
		// timerWasVisible makes Hide run only on the first frame after the countdown ends, not on
		// every frame.
		if (timerWasVisible) {
			timerWasVisible = false;
			timerPanel.Hide ();
		}
		IconStarBonus.Saturate ();
		_isEndTime = true;
		if (StarBonusManager.starsInBox < 20 && StarBonusManager.starsInBox > 0) {
			starsCounter.text = SetCellectStarTxt (StarBonusManager.starsInBox);
			GlowStarBonus.isGlow = false;
		} else if (StarBonusManager.starsInBox >= 20) {
			starsCounter.text = SetCellectStarTxt (20);
			GlowStarBonus.isGlow = true;
		} else {
			starsCounter.text = SetCellectStarTxt ();
			GlowStarBonus.isGlow = false;
		}
	}

	private string SetCellectStarTxt (int i = 0) {
		return i.ToString () + " / " + 20;
	}
}
