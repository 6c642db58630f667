using System.Collections;
using UnityEngine;

/// <summary>
/// Keeps the timers of the upgrades on their way (DailyChallengeController hangs them on this
/// object, which lives for the whole run) and, at start, sets them again from the saved delivery
/// times, once the server time is known or after a short wait without it.
/// </summary>
public class RestoreUpgradesDelivery : UnityHelpers.MonoSingleton<RestoreUpgradesDelivery>
{
	private const float SERVER_TIME_WAIT = 10f;

	private bool _restored;

	public override void Init()
	{
		DontDestroyOnLoad(gameObject);
	}

	private IEnumerator Start()
	{
		if (_restored)
		{
			yield break;
		}

		float waitEnd = Time.realtimeSinceStartup + SERVER_TIME_WAIT;
		while (!DailyChallengeController.isSync && Time.realtimeSinceStartup < waitEnd)
		{
			yield return null;
		}

		_restored = true;
		DailyChallengeController.RestoreUpgradesDeliveryTimes();
	}
}
