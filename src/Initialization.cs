/*
 * On startup, detects an app install or update by comparing the stored bundle version code with
 * the current one. On a change it flags the first run after update, for old builds of one bundle
 * id wipes PlayerPrefs once, and stores the new code. It then sends the user id, build date,
 * session and currency balances to Crashlytics, at once if GameAnalytics is available or else when
 * its started event arrives.
 */
using Fabric.Crashlytics;
using UnityEngine;
using Galnovia;
using CodeStage.AntiCheat.ObscuredTypes;
using DeltaDNA;

public class Initialization : MonoBehaviour
{
    public const string BUNDLE_VERSION_CODE_KEY = "BUNDLE_VERSION_CODE_KEY";
    private const string bundleIDThatResetsPrefs = "mobi.galnovia.gun3";
    private const int highrstBundleVersionCodeThatResetsPrefs = 170;

    public void Start()
    {
        // The default of 0 makes a first install count as an update too.
        if (ObscuredPrefs.GetInt(BUNDLE_VERSION_CODE_KEY, 0) != CurrentBundleVersion.bundleVersionCode)
        {
            OnApplicationUpdate();
            // Recorded after the update handling, so a later launch with the same code skips it.
            ObscuredPrefs.SetInt(BUNDLE_VERSION_CODE_KEY, CurrentBundleVersion.bundleVersionCode);
        }

        InitializeCrashlytics();
    }

    private void InitializeCrashlytics()
    {
        if (GameAnalytics.IsAvailable())
        {
            SetCrashlyticsData();
        }
        else
        {
            // Subscribed only when analytics is not yet available; OnDestroy unsubscribes either
            // way.
            EvtBase<EvtDelegate>.Register("GameAnalytics.started", OnGameAnalyticsStarted);
        }
    }

    public void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister("GameAnalytics.started", OnGameAnalyticsStarted);
    }

    private void OnGameAnalyticsStarted()
    {
        SetCrashlyticsData();
    }

    /// <summary>
    /// Currency values are a snapshot taken when this runs; nothing here updates them later.
    /// </summary>
    void SetCrashlyticsData()
    {
        Crashlytics.SetUserIdentifier(DDNA.Instance.UserID);
        Crashlytics.SetKeyValue("BuildDate", DDebug.GetBuildDate());
        Crashlytics.SetKeyValue("SessionID", DDNA.Instance.SessionID);
        Crashlytics.SetKeyValue("Eagles", UserPreferences.HardCurrency.ToString());
        Crashlytics.SetKeyValue("Coins", UserPreferences.SoftCurrency.ToString());
    }

    void OnApplicationUpdate()
    {
        UserPreferences.firstRunAfterAppUpdate = true;
        DeletePlayerPrefsIfNeeded();
    }

    void DeletePlayerPrefsIfNeeded()
    {
        // Applies only to the named bundle id with version code 170 or lower; for example code 150
        // proceeds and 171 returns.
        if (CurrentBundleVersion.bundleId != bundleIDThatResetsPrefs || CurrentBundleVersion.bundleVersionCode > highrstBundleVersionCodeThatResetsPrefs)
        {
            return;
        }

        // The ObscuredPrefs flag keyed by the bundle id makes the wipe happen once, and it is
        // written after DeleteAll so the wipe does not clear it.
        if (!ObscuredPrefs.GetBool(bundleIDThatResetsPrefs))
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            ObscuredPrefs.SetBool(bundleIDThatResetsPrefs, true);
        }
    }
}
