/*
 * Runs a one-time grenade reminder: unless a persistent flag says it already ran, it waits for the
 * reminder's show event, grants one grenade if the player has none, sets the flag, and then hides
 * the reminder on the first HandGrenadeUsed event.
 */
using UnityEngine;

public class GrenadeReminderListener : MonoBehaviour
{
	[SerializeField]
	private BoostReminder _GrenadeBoostReminder;

	private const string GRENADE_TUTORIAL_COMPLETE = "GrenadeReminderListener.GRENADE_TUTORIAL_COMPLETE";

	private void Start()
	{
		if (_GrenadeBoostReminder != null)
		{
		    // Once the flag is stored, later runs disable the reminder straight away and register
		    // nothing.
		    if (Galnovia.PersistentData.GetInt(GRENADE_TUTORIAL_COMPLETE, 0, Galnovia.PersistentData.StartTrackMode.notEncrypted) > 0)
		    {
				_GrenadeBoostReminder.DisableReminder();
			}
		    else if (!string.IsNullOrEmpty(_GrenadeBoostReminder.showEventName))
            {
				Evt.Register(_GrenadeBoostReminder.showEventName, OnGrenadeBoostReminderShow);
			}
		}
	}

	public void OnDestroy()
	{
		if (_GrenadeBoostReminder != null)
		{
			Evt.Unregister(_GrenadeBoostReminder.showEventName, OnGrenadeBoostReminderShow);
		}

		Evt.Unregister("HandGrenadeUsed", OnGrenadeUsed);
	}

	void OnGrenadeBoostReminderShow()
	{
		if (UserPreferences.Grenades == 0)
        {
			UserPreferences.Grenades = 1;
			Evt.Unregister(_GrenadeBoostReminder.showEventName, OnGrenadeBoostReminderShow);
			Evt.Dispatch("BoostItemDisplay.UPDATE_BOOSTS_COUNT");
		}

		// The flag is set whether or not a grenade was granted.
		Galnovia.PersistentData.SetInt(GRENADE_TUTORIAL_COMPLETE, 1, false);

		Evt.Register("HandGrenadeUsed", OnGrenadeUsed);
	}

	void OnGrenadeUsed()
    {
		Evt.Unregister("HandGrenadeUsed", OnGrenadeUsed);
		Evt.Dispatch(_GrenadeBoostReminder.hideEventName);
	}
}
