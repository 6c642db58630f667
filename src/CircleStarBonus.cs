/*
 * Drives a radial UISprite fill for the star bonus. While the bonus timer runs, the fill shows the
 * share of the wait that has passed. Once the timer ends, it shows the stars in the box out of 20,
 * clamped to 0..1. Each enable first ramps the fill up over 20 frames, and FixedUpdate only takes
 * over after that.
 */
using UnityEngine;
using System.Collections;
using UnityHelpers;

public class CircleStarBonus : MonoBehaviour {

	private UISprite _circlePercentage;

	private bool _canUpdate;

	void Start () {
		try {
			_circlePercentage = GetComponent<UISprite> ();
		} catch (System.Exception e) {
			Debug.LogError ("This component doesen't exist, error: " + e);
		}
	}

	void FixedUpdate () {
		if (_canUpdate) {
			if (StarBonusTimeManager.TimeUntilNextBonus > 0) {
				// Elapsed fraction: with a 3600 s wait and 900 s left, dif is 2700 and the fill is
				// 0.75.
				var dif = (UserPreferences.TimeToNextStarBonus) - StarBonusTimeManager.TimeUntilNextBonus;
				_circlePercentage.fillAmount = ((float)dif / UserPreferences.TimeToNextStarBonus);
			} else {
				SetPercentageCircle (StarBonusManager.starsInBox / 20f);
			}
		}
	}

	private void OnEnable () {
		StartCoroutine (AnimateFillCircle ());
	}

	/// <summary>
	/// Unity calls OnEnable before Start, so on the first enable the sprite is still null and this
	/// skips straight to enabling updates.
	/// </summary>
	private IEnumerator AnimateFillCircle () {
		_canUpdate = false;

		if (_circlePercentage != null) {
			float destination;
			if (StarBonusTimeManager.TimeUntilNextBonus > 0) {
				destination = ((float)(UserPreferences.TimeToNextStarBonus - StarBonusTimeManager.TimeUntilNextBonus) / UserPreferences.TimeToNextStarBonus);

			} else {
				destination = StarBonusManager.starsInBox / 20f;
			}

			for (int i = 0; i < 20; ++i) {
				_circlePercentage.fillAmount = i * destination / 20;
				yield return null;
			}
		}

		_canUpdate = true;
	}

	private void SetPercentageCircle (float f) {
		if (f >= 1) {
			_circlePercentage.fillAmount = 1;
		} else if (f < 1 && f > 0) {
			_circlePercentage.fillAmount = f;
		} else {
			_circlePercentage.fillAmount = 0;
		}
	}
}
