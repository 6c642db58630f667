/*
 * Shows the medkit reminder at most once per component lifetime, when health drops below 4. It
 * does so only while the adrenaline reminder key is absent, the stored show count is 4 or less,
 * and the current main mission index is at least 2.
 */
using Galnovia;
using Galnovia.FirebaseIntegration;
using UnityEngine.UI;
using UnityHelpers;
using UnityEngine;

public class MedkitReminderListener : MonoBehaviour
{
    private const string MedkitReminderShowCountKey = "MedkitReminderShowCountKey";
    private const int MaxMedkitReminderShows = 4;

    private int _numMedKitReminderShows;

    private void Start()
    {
        _numMedKitReminderShows = PersistentData.GetInt(MedkitReminderShowCountKey);

        if (!PersistentData.HasKey("AdrenalineReminderEnabled") && _numMedKitReminderShows <= MaxMedkitReminderShows
            && MonoSingleton<ChallengeBalance>.instance.currentSet.GetCurrentMainMissionIndex() >= 2)
        {
            EvtBase<EvtDelegate<float>>.Register("PlayerHealth.HealthChanged", OnPlayerHealthChanged);
        }
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate<float>>.Unregister("PlayerHealth.HealthChanged", OnPlayerHealthChanged);
    }

    private void OnPlayerHealthChanged(float health)
    {
        // Crossing the threshold adds one to the persistent count and unregisters the handler, so
        // later health changes do nothing until a new listener starts.
        if (health < healthThreshold)
        {
            PersistentData.SetInt(MedkitReminderShowCountKey, _numMedKitReminderShows + 1);
            Evt.Dispatch("ShowAndHideMedkitReminder");
            EvtBase<EvtDelegate<float>>.Unregister("PlayerHealth.HealthChanged", OnPlayerHealthChanged);
        }
    }

    private const float healthThreshold = 4f;
}
