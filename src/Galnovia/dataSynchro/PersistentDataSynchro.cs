/*
 * Keeps locally saved game data in step with an external store, using a clock and a store that
 * Awake takes from components on the same GameObject or that are passed to Initialize. A repeating
 * coroutine turns the realtime of the latest local data change into a clock timestamp and keeps it
 * in PlayerPrefs, next to the store timestamp of the last successful push or pull. SynchronizeData
 * asks the store for its update timestamp, and ResolveDataSynchro compares the three values. It
 * then either finishes, reports a conflict, or chains into PushAppDataToExternalDataStore or
 * PullAppDataFromExternalDataStore, handing the caller's handler on through _onSynchroResult.
 * Pending flags stop a second operation from starting while one is running. A single shared
 * timeout coroutine, together with _processTimedOut, makes storage callbacks that arrive after a
 * timeout do nothing.
 */
using System.Collections;
using UnityEngine;
using System;
using Action = System.Action;
using System.Collections.Generic;
using UnityHelpers;

namespace Galnovia.dataSynchro {
public class PersistentDataSynchro : MonoSingleton<PersistentDataSynchro> {
    /// <summary>
    /// Intervals in seconds for the coroutines below: polling the timestamp supplier, logging while
    /// uninitialised, refreshing the clock, and re-stamping local changes (10 s after a stamp was
    /// saved, 1 s otherwise).
    /// </summary>
    private const float GET_TIMESTAMP_INTERVAL = 5.0f;
    private const float INITIALIZATION_INTERVAL = 5.0f;
    private const float TIMESTAMP_SYNCHRONIZATION_INTERVAL = 30.0f;
    private const float SAVE_LOCAL_DATA_TIMESTAMP_INTERVAL = 10.0f;
    private const float FIRST_SAVE_LOCAL_DATA_TIMESTAMP_INTERVAL = 1f;
    /// <summary>
    /// Value for a timestamp that was never stored; the PlayerPrefs getters below return it when
    /// their key is absent.
    /// </summary>
    private const long TIMESTAMP_NEVER_SET = -1;

    /// <summary>
    /// PlayerPrefs keys: the clock time of the last local data change (stored as a string), a 0/1
    /// flag for a change made while no clock time was known, and the store timestamp of the last
    /// successful push or pull.
    /// </summary>
    private const string LOCAL_DATA_TIMESTAMP_KEY = "PersistentData.timestamp";
    private const string LOCAL_DATA_UNKNOWN_TIMESTAMP_KEY = "PersistentData.unknownTimestamp";
    private const string LAST_SYNCHRONIZATION_TIMESTAMP_KEY = "PersistentData.synchroTimestamp";

    private ITimestamp _timestampSupplier;
    private IExternalStorage _externalStorage;
    private bool _initialized;

    private System.Action<SynchroResult> _onSynchroResult;

    /// <summary>
    /// Holds the last value the setter wrote; -1 means nothing was written this session, so the
    /// first assignment always reaches PlayerPrefs. The getter ignores it and reads PlayerPrefs,
    /// where an absent key reads as 0, i.e. false.
    /// </summary>
    private int _localDataTimestampUnknown = -1;
    private bool LocalDataTimestampUnknown {
        get { return (PlayerPrefs.GetInt(PersistentDataSynchro.LOCAL_DATA_UNKNOWN_TIMESTAMP_KEY) == 1); }

        set {
            if (value) {
                if (_localDataTimestampUnknown != 1) {
                    _localDataTimestampUnknown = 1;
                    UnityEngine.PlayerPrefs.SetInt(PersistentDataSynchro.LOCAL_DATA_UNKNOWN_TIMESTAMP_KEY, _localDataTimestampUnknown);
                }
            }
            else {
                if (_localDataTimestampUnknown != 0) {
                    _localDataTimestampUnknown = 0;
                    UnityEngine.PlayerPrefs.SetInt(PersistentDataSynchro.LOCAL_DATA_UNKNOWN_TIMESTAMP_KEY, _localDataTimestampUnknown);
                }
            }
        }
    }

    /// <summary>
    /// Latest clock value from the supplier and the realtimeSinceStartup at which it arrived;
    /// CalculateCurrTimestamp extrapolates from this pair.
    /// </summary>
    private long _lastTimestamp = TIMESTAMP_NEVER_SET;
    private float _timeTimestampReceived = -1;

    /// <summary>
    /// Realtime of the last data change already turned into a stored timestamp; compared with
    /// PersistentData.GetLastTimeDataWasChanged to detect new changes.
    /// </summary>
    private float _lastTimeDataChanged = -1;
    /// <summary>
    /// Store timestamp last received or saved, returned by GetLastExternalDataTimestamp.
    /// </summary>
    private long _lastExternalDataTimestamp = -1;

    /// <summary>
    /// True only once both dependencies are set and a clock value above 0 has arrived; a value of
    /// exactly 0 counts as not ready here, although CalculateCurrTimestamp accepts it.
    /// </summary>
    public bool IsReady { get { return _initialized && _lastTimestamp > 0; } }

    /// <summary>
    /// Only one push or pull runs at a time; _synchroPending covers a whole SynchronizeData call,
    /// including the push or pull it chains into.
    /// </summary>
    private bool _pullingDataPending;
    private bool _pushingDataPending;
    private bool _synchroPending;

    #region Unity Events
    /// <summary>
    /// On pause, PlayerPrefs are flushed and the latest data change is then turned into a stored
    /// timestamp.
    /// </summary>
    public void OnApplicationPause(bool pause) {
        if (pause) {
            PlayerPrefs.Save();
            SaveLastLocalDataChangeTimestamp();
        }
    }

    /// <summary>
    /// If either component is missing, _initialized stays false; a later Initialize call that
    /// passes both can still complete setup.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        GameObject.DontDestroyOnLoad(this);
        _timestampSupplier = GetComponent<ITimestamp>();
        _externalStorage = GetComponent<IExternalStorage>();
        Initialize(_timestampSupplier, _externalStorage);
    }

    /// <summary>
    /// Logs every 5 seconds until initialised. Waiting on GetTimestamp lasts until the first clock
    /// value arrives plus the 30-second refresh wait, because that coroutine ends only after
    /// scheduling its next run; only then does the repeated local stamping start.
    /// </summary>
    public IEnumerator Start() {
        while (!_initialized) {
            Debug.LogError("PersistentDataSynchro not initialized");
            yield return new WaitForSeconds(INITIALIZATION_INTERVAL);
        }

        yield return StartCoroutine(GetTimestamp());
        StartCoroutine(SaveLocalDataTimestampRepetitively());
    }

    /// <summary>
    /// Only logs an error; base.OnDestroy is not called from here.
    /// </summary>
    public override void OnDestroy() {
        Debug.LogError("PersistentDataSynchro should never be destroyed.");
    }
    #endregion

    /// <summary>
    /// Non-null arguments replace the current dependencies, but _initialized is set only when both
    /// are non-null; once it is set, every later call returns at once.
    /// </summary>
    public void Initialize(ITimestamp timestampSupplier, IExternalStorage externalStorage) {
        if (_initialized) {
            return;
        }
        if (timestampSupplier != null) {
            _timestampSupplier = timestampSupplier;
        }
        if (externalStorage != null) {
            _externalStorage = externalStorage;
        }
        if (timestampSupplier != null && externalStorage != null) {
            _initialized = true;
        }
    }

    /// <summary>
    /// Checks preconditions in order, and each failure reports its own SynchroResult to
    /// onSynchroResult without changing state. A positive timoutSecs starts the shared timeout; on
    /// expiry it clears all three pending flags and reports failedSynchroTimeout. Zero or negative
    /// means no timeout. The handler is stored so that the chained push or pull, which
    /// ResolveDataSynchro calls with a timeout of -1, reports to the same caller under this same
    /// timeout.
    /// </summary>
    public void SynchronizeData(System.Action<SynchroResult> onSynchroResult, float timoutSecs) {
        if (!CheckForInitialization(onSynchroResult, "Cant synchronize data as PersistentDataSynchro is not initialized")) {
            return;
        }
        if (!CheckForExternalStorageAvailability(onSynchroResult, "Trying to synchronize app data with external source but external storage is not available")) {
            return;
        }
        if (_synchroPending) {
            TriggerSynchroResultHandlerAndError(SynchroResult.failedSynchroPending, onSynchroResult, "Trying to synchronize app data but there is already synchro request pending results");
            return;
        }
        if (_pushingDataPending) {
            TriggerSynchroResultHandlerAndError(SynchroResult.failedPushingPending, onSynchroResult, "Trying to synchronize app data but there is a push request pending results");
            return;
        }
        if (_pullingDataPending) {
            TriggerSynchroResultHandlerAndError(SynchroResult.failedPullingPending, onSynchroResult, "Trying to synchronize app data but there is a pull request pending results");
            return;
        }
        _processTimedOut = false;
        if (timoutSecs > 0) {
            KillProcessTimeout();
            _timeoutCoroutine = StartCoroutine(TimeoutCoroutine(timoutSecs, () => {
                _synchroPending = false;
                _pushingDataPending = false;
                _pullingDataPending = false;
                TriggerSynchroResultHandler(SynchroResult.failedSynchroTimeout, onSynchroResult);
            }));
        }
        _synchroPending = true;
        _onSynchroResult = onSynchroResult;
        _externalStorage.GetLastUpdateTimestamp(OnExternalDataTimestampReceived);
    }

    /// <summary>
    /// While a synchro is pending, only its stored handler may push; that is how the chained call
    /// from ResolveDataSynchro passes this check, and any other caller gets failedSynchroPending.
    /// </summary>
    public void PushAppDataToExternalDataStore(System.Action<SynchroResult> onPushResult, float timoutSecs) {
        if (!CheckForInitialization(onPushResult, "Cant push data to external storage as PersistentDataSynchro is not initialized")) {
            return;
        }
        if (_synchroPending && onPushResult != _onSynchroResult) {
            Debug.LogError("Trying to push app data to external storage but there is a synchro request pending results");
            if (onPushResult != null) {
                onPushResult(SynchroResult.failedSynchroPending);
            }
            return;
        }
        // When a synchro's chained push cannot run, the synchro's timeout and pending flag are
        // cleared here, because no storage callback will arrive to clear them.
        if (!CheckForExternalStorageAvailability(onPushResult, "Trying to push app data to external storage but it's not available")) {
            if (_synchroPending) {
                KillProcessTimeout();
                _synchroPending = false;
            }
            return;
        }
        if (_pushingDataPending) {
            TriggerSynchroResultHandlerAndError(SynchroResult.failedPushingPending, onPushResult, "Trying to push app data to external source but there is already push request pending results");
            return;
        }
        if (_pullingDataPending) {
            TriggerSynchroResultHandlerAndError(SynchroResult.failedPullingPending, onPushResult, "Trying to push data to external storage but there is a pull request pending results");
            return;
        }
        // Without a clock value there is nothing to stamp the upload with, e.g. before
        // GetTimestamp has received its first value.
        if (_lastTimestamp < 0) {
            if (_synchroPending) {
                KillProcessTimeout();
                _synchroPending = false;
            }
            TriggerSynchroResultHandlerAndError(SynchroResult.failedNoTimestamp, onPushResult, "Trying to synchronize app data with external source but no access to timestamp");
            return;
        }
        _pushingDataPending = true;

        PlayerPrefs.Save();
        SaveLastLocalDataChangeTimestamp();
        // The same value is sent with the image and, on success, saved as the last synchro
        // timestamp, so the store and the local record agree afterwards; the equality checks in
        // ResolveDataSynchro depend on this.
        long currentTimestamp = CalculateCurrTimestamp();

        _processTimedOut = false;
        // With -1, as in a chained call, a timeout already running for the synchro is kept rather
        // than replaced.
        if (timoutSecs > 0) {
            KillProcessTimeout();
            _timeoutCoroutine = StartCoroutine(TimeoutCoroutine(timoutSecs, () => {
                _pushingDataPending = false;
                TriggerSynchroResultHandler(SynchroResult.failedPushTimeout, onPushResult);
            }));
        }

        SetDebugLog("------ start pushing, currentTimestamp = " + currentTimestamp);

        // The callback clears both flags before the timed-out check, so a late reply still frees
        // the synchroniser; if the timeout already fired, its handler has reported and this result
        // is dropped.
        _externalStorage.SetAppDataImage(PersistentData.GetWholeSavedData(), currentTimestamp, (bool success) => {
            _pushingDataPending = false;
            _synchroPending = false;

            if (_processTimedOut) {
                return;
            }
            KillProcessTimeout();

            if (success) {
                SetDebugLog("------ finished pushing, currentTimestamp = " + currentTimestamp);
                // After success the last synchro timestamp equals the store's, and the change
                // stamp is refreshed once more.
                SaveLastSynchroTimestamp(currentTimestamp);
                SaveLastLocalDataChangeTimestamp();
                TriggerSynchroResultHandler(SynchroResult.localDataImagePushed, onPushResult);
            }
            else {
                TriggerSynchroResultHandler(SynchroResult.failedExternalSave, onPushResult);
            }
        });
    }

    /// <summary>
    /// Without externalDataTimestamp (the -1 default), first asks the store for its timestamp and
    /// re-enters through OnExternalDataTimestampOnlyForPullReceived with that value. It does not
    /// check _synchroPending, so ResolveDataSynchro can chain into it directly.
    /// </summary>
    public void PullAppDataFromExternalDataStore(System.Action<SynchroResult> onPullResult, float timoutSecs, long externalDataTimestamp = TIMESTAMP_NEVER_SET) {
        if (!CheckForInitialization(onPullResult, "Cant pull data from external storage as PersistentDataSynchro is not initialized")) {
            return;
        }
        if (!CheckForExternalStorageAvailability(onPullResult, "Trying to pull app data from external storage but it's not available")) {
            return;
        }
        if (_pullingDataPending) {
            TriggerSynchroResultHandlerAndError(SynchroResult.failedPullingPending, onPullResult, "Trying to pull data from external storage but there is already pull request pending results");
            return;
        }
        if (_pushingDataPending) {
            TriggerSynchroResultHandlerAndError(SynchroResult.failedPushingPending, onPullResult, "Trying to pull data from external source but there is a push request pending results");
            return;
        }

        _pullingDataPending = true;

        // Caching stays on for the whole pull and is switched off again in the data callback and
        // in the negative-timestamp path of OnExternalDataTimestampOnlyForPullReceived.
        PersistentData.CacheAllData = true;

        _processTimedOut = false;
        if (timoutSecs > 0) {
            KillProcessTimeout();
            _timeoutCoroutine = StartCoroutine(TimeoutCoroutine(timoutSecs, () => {
                _pullingDataPending = false;
                TriggerSynchroResultHandler(SynchroResult.failedPullTimeout, onPullResult);
            }));
        }

        // The handler is parked in _onSynchroResult for the timestamp callback, which passes it
        // back in; the timeout started above keeps running across the re-entry because that call
        // uses -1.
        if (externalDataTimestamp < 0) {
            _onSynchroResult = onPullResult;
            _externalStorage.GetLastUpdateTimestamp(OnExternalDataTimestampOnlyForPullReceived);
            return;
        }

        SetDebugLog("------ start pulling, localTimestamp = " + externalDataTimestamp);

        // Existing data is deleted before the image is set, and both timestamps are set to the
        // store's value. A later SynchronizeData with no newer local stamp therefore finds
        // external equal to last synchro and reports dataAlreadySynchronized. An exception in any
        // of these steps is reported as failedExternalRead, and earlier steps may already have run
        // by then.
        _externalStorage.GetAppDataImage((Dictionary<string, object> data) => {
            PersistentData.CacheAllData = false;
            _pullingDataPending = false;
            _synchroPending = false;

            if (_processTimedOut) {
                return;
            }
            KillProcessTimeout();

            // A null image is reported as failedExternalDataEmpty and leaves local data untouched.
            if (data == null) {
                TriggerSynchroResultHandler(SynchroResult.failedExternalDataEmpty, onPullResult);
                return;
            }

            try {
                PersistentData.DeleteAll();
                SetDebugLog("------ all deleted");

                PersistentData.SetDataImage(data);
                SetDebugLog("------ data image set");
                SaveLastSynchroTimestamp(externalDataTimestamp);
                SetDebugLog("------ timestamp saved");
                SaveLocalDataTimestamp(externalDataTimestamp);
                SetDebugLog("------ timestamp daved to prefs");
                PlayerPrefs.Save();
                SetDebugLog("------ Prefs saved");
                TriggerSynchroResultHandler(SynchroResult.externalDataImagePulled, onPullResult);
                SetDebugLog("------ finished pulling, localTimestamp = " + externalDataTimestamp);
            }
            catch (Exception exception) {
                Debug.LogError("Pulling data from external storage failed with:\n" + exception.Message);
                TriggerSynchroResultHandler(SynchroResult.failedExternalRead, onPullResult);
            }
            // When FlushCachedData returns true, a new change stamp is recorded. Otherwise the
            // current change time is marked as already seen, so the next stamping pass does not
            // count the pulled data as a local edit.
            if (PersistentData.FlushCachedData()) {
                SaveLastLocalDataChangeTimestamp();
            }
            else {
                _lastTimeDataChanged = PersistentData.GetLastTimeDataWasChanged();
            }
        });
    }

    /// <summary>
    /// One timeout is shared by all operations: starting a new one stops the previous one, and
    /// _processTimedOut tells callbacks arriving after expiry to do nothing.
    /// </summary>
    private Coroutine _timeoutCoroutine;
    private bool _processTimedOut;
    /// <summary>
    /// KillProcessTimeout resets _processTimedOut to false, so it must run before the flag is set
    /// to true; the flag stays true until the next operation or KillProcessTimeout clears it.
    /// </summary>
    private IEnumerator TimeoutCoroutine(float timeoutSecs, Action onTimeoutResult) {
        yield return new WaitForSeconds(timeoutSecs);
        KillProcessTimeout();
        _processTimedOut = true;
        onTimeoutResult();
    }

    /// <summary>
    /// Afterwards both timestamp getters return -1 and the unknown flag reads false, so until a
    /// change is stamped again the next synchronisation treats local data as never set.
    /// </summary>
    public void ClearAll() {
        PersistentData.DeleteAll();
        PlayerPrefs.DeleteKey(LOCAL_DATA_TIMESTAMP_KEY);
        PlayerPrefs.DeleteKey(LOCAL_DATA_UNKNOWN_TIMESTAMP_KEY);
        PlayerPrefs.DeleteKey(LAST_SYNCHRONIZATION_TIMESTAMP_KEY);
    }

    public long GetLastExternalDataTimestamp() {
        return _lastExternalDataTimestamp;
    }

    /// <summary>
    /// Stores -2 as the last synchro timestamp, below any non-negative store timestamp, so the next
    /// synchronisation takes the external-changed branch: e.g. external 500 &gt; -2 with local 450
    /// &gt; -2 gives conflictExternalAndLocalDataChanged.
    /// </summary>
    public void ForceConflict() {
        SaveLastSynchroTimestamp(-2);
    }

    /// <summary>
    /// Polls every 5 seconds until the supplier is available and returns a non-negative value. The
    /// reference realtime moves only when the value grows; the first value always counts, since the
    /// starting value is -1. After 30 seconds a new run starts and this one ends.
    /// </summary>
    private IEnumerator GetTimestamp() {
        while (!_timestampSupplier.IsTimestampAvailable()) {
            yield return new WaitForSeconds(GET_TIMESTAMP_INTERVAL);
        }

        long prevTimestamp = _lastTimestamp;
        while ((_lastTimestamp = _timestampSupplier.GetTimestamp()) < 0) {
            yield return new WaitForSeconds(GET_TIMESTAMP_INTERVAL);
        }
        if (prevTimestamp < _lastTimestamp) {
            _timeTimestampReceived = Time.realtimeSinceStartup;
        }

        SetDebugLog("########## _timeTimestampReceived = " + _timeTimestampReceived + " _lastTimestamp = " + _lastTimestamp);

        yield return new WaitForSeconds(TIMESTAMP_SYNCHRONIZATION_INTERVAL);
        StartCoroutine(GetTimestamp());
    }

    /// <summary>
    /// Adds the seconds elapsed since the clock value arrived, so the supplier's value is treated
    /// as counting seconds. Example: 1000 received at realtime 20.0 and called at 27.4 gives 1000 +
    /// Convert.ToInt64(7.4) = 1007; Convert rounds to nearest, unlike the (long) cast used when
    /// stamping changes. A negative value is returned unchanged when no clock value exists yet.
    /// </summary>
    private long CalculateCurrTimestamp() {
        if (_lastTimestamp < 0) {
            return _lastTimestamp;
        }
        return _lastTimestamp + Convert.ToInt64(Time.realtimeSinceStartup - _timeTimestampReceived);
    }

    /// <summary>
    /// Re-runs itself 10 seconds after a stamp was saved and after 1 second otherwise;
    /// SaveLastLocalDataChangeTimestamp also returns false when nothing changed, so with no edits
    /// it checks every second.
    /// </summary>
    private IEnumerator SaveLocalDataTimestampRepetitively() {
        bool success = SaveLastLocalDataChangeTimestamp();
        float saveInterval = success ? SAVE_LOCAL_DATA_TIMESTAMP_INTERVAL : FIRST_SAVE_LOCAL_DATA_TIMESTAMP_INTERVAL;
        yield return new WaitForSeconds(saveInterval);
        StartCoroutine(SaveLocalDataTimestampRepetitively());
    }

    /// <summary>
    /// Returns true only when a new change was turned into a stored timestamp; a negative change
    /// time means there is nothing to stamp. Example: clock 1007, realtime 27.4, change at 25.0
    /// gives 1007 - (long)2.4 = 1005. Without a clock value, the change is flagged as having an
    /// unknown time and _lastTimeDataChanged is not advanced, so the next pass tries again.
    /// </summary>
    private bool SaveLastLocalDataChangeTimestamp() {
        float timeDataChanged = PersistentData.GetLastTimeDataWasChanged();
        if (timeDataChanged >= 0 && _lastTimeDataChanged != timeDataChanged) {
            SetDebugLog("--------------- _lastTimeDataChanged = " + _lastTimeDataChanged + " timeDataChanged = " + timeDataChanged);
            var currTimestamp = CalculateCurrTimestamp();
            if (currTimestamp >= 0) {
                var timestamp = currTimestamp - (long) (Time.realtimeSinceStartup - timeDataChanged);
                SaveLocalDataTimestamp(timestamp);
                // A successful stamp clears the unknown flag, so it stays set only while an
                // unstamped change made without a clock remains.
                LocalDataTimestampUnknown = false;
                _lastTimeDataChanged = timeDataChanged;
                return true;
            }
            else {
                LocalDataTimestampUnknown = true;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Stored as a string because PlayerPrefs has no long type.
    /// </summary>
    private void SaveLocalDataTimestamp(long timestamp) {
        SetDebugLog("------------- SaveLocalDataTimestamp: " + timestamp + "\n" + Environment.StackTrace);
        PlayerPrefs.SetString(LOCAL_DATA_TIMESTAMP_KEY, timestamp.ToString());
    }

    /// <summary>
    /// Also updates the in-memory value returned by GetLastExternalDataTimestamp.
    /// </summary>
    private void SaveLastSynchroTimestamp(long timestamp) {
        _lastExternalDataTimestamp = timestamp;
        SetDebugLog("------------- SaveLastSynchroTimestamp: " + timestamp + "\n" + Environment.StackTrace);
        PlayerPrefs.SetString(LAST_SYNCHRONIZATION_TIMESTAMP_KEY, timestamp.ToString());
    }

    /// <summary>
    /// The received timestamp is kept even after a timeout, but resolution then stops. Local
    /// changes are stamped first so that edits since the last periodic pass take part in the
    /// comparison.
    /// </summary>
    private void OnExternalDataTimestampReceived(long timestamp) {
        _lastExternalDataTimestamp = timestamp;
        if (_processTimedOut) {
            return;
        }
        SaveLastLocalDataChangeTimestamp();

        long localDataTimestamp = GetLocalDataTimestamp();
        long lastSynchroTimestamp = GetLastSynchroTimestamp();

        ResolveDataSynchro(timestamp, localDataTimestamp, lastSynchroTimestamp);
    }

    /// <summary>
    /// A negative store timestamp means the store holds nothing: caching is turned off, the timeout
    /// is stopped and failedExternalDataEmpty goes to the parked handler. Otherwise the pull
    /// re-enters with the timestamp and the parked handler, which is then cleared; the re-entry's
    /// data callback calls it as its own handler.
    /// </summary>
    private void OnExternalDataTimestampOnlyForPullReceived(long timestamp) {
        _lastExternalDataTimestamp = timestamp;
        if (_processTimedOut) {
            return;
        }
        // The first entry's own pending flag is lifted so that the re-entry is not refused.
        _pullingDataPending = false;
        if (timestamp < 0) {
            PersistentData.CacheAllData = false;
            KillProcessTimeout();
            TriggerSynchroResultHandler(SynchroResult.failedExternalDataEmpty);
            return;
        }
        PullAppDataFromExternalDataStore(_onSynchroResult, -1, timestamp);
        _onSynchroResult = null;
    }

    /// <summary>
    /// Checks in this order: external and local both never set gives neverPlayedBefore; local never
    /// set and not flagged unknown pulls; external never set pushes; external newer than last
    /// synchro is a conflict if local is also newer or its time is unknown, and a pull otherwise;
    /// external older than last synchro pushes; local newer pushes; external equal to last synchro
    /// gives dataAlreadySynchronized. With last synchro 400: external 500 and local 450 conflict,
    /// 500 and 380 pull, 400 and 450 push, 400 and 380 are already synchronized.
    /// </summary>
    private void ResolveDataSynchro(long externalDataTimestamp, long localDataTimestamp, long lastSynchroTimestamp) {
        Debug.LogError("--------- lastSynchroTimestamp = " + lastSynchroTimestamp + " externalDataTimestamp = " + externalDataTimestamp + "  localDataTimestamp = " + localDataTimestamp);
        if (externalDataTimestamp == TIMESTAMP_NEVER_SET && localDataTimestamp == TIMESTAMP_NEVER_SET) {
            // Each branch that ends the synchro here stops the timeout and clears _synchroPending
            // itself; the push and pull branches leave that to the chained call.
            KillProcessTimeout();
            _synchroPending = false;
            TriggerSynchroResultHandler(SynchroResult.neverPlayedBefore);
        }
        else if (localDataTimestamp == TIMESTAMP_NEVER_SET && !LocalDataTimestampUnknown) {
            PullAppDataFromExternalDataStore(_onSynchroResult, -1, externalDataTimestamp);
        }
        else if (externalDataTimestamp == TIMESTAMP_NEVER_SET) {
            PushAppDataToExternalDataStore(_onSynchroResult, -1);
        }
        else if (externalDataTimestamp > lastSynchroTimestamp) {
            if (localDataTimestamp > lastSynchroTimestamp) {
                KillProcessTimeout();
                _synchroPending = false;
                TriggerSynchroResultHandler(SynchroResult.conflictExternalAndLocalDataChanged);
            }
            else if (LocalDataTimestampUnknown) {
                KillProcessTimeout();
                _synchroPending = false;
                TriggerSynchroResultHandler(SynchroResult.conflictCantTellWhenLocalWasChanged);
            }
            else {
                PullAppDataFromExternalDataStore(_onSynchroResult, -1, externalDataTimestamp);
            }
        }
        else if (externalDataTimestamp < lastSynchroTimestamp) {
            Debug.LogError("Sth went wrong as last synchronization timestamp is greater than external data timestamp");
            PushAppDataToExternalDataStore(_onSynchroResult, -1);
        }
        else if (localDataTimestamp > lastSynchroTimestamp) {
            PushAppDataToExternalDataStore(_onSynchroResult, -1);
        }
        else if (externalDataTimestamp == lastSynchroTimestamp) {
            KillProcessTimeout();
            _synchroPending = false;
            TriggerSynchroResultHandler(SynchroResult.dataAlreadySynchronized);
        }
        else {
            SetDebugLog("---- fallback push");
            PushAppDataToExternalDataStore(_onSynchroResult, -1);
        }
    }

    /// <summary>
    /// If customHandler is the stored handler, it is called and the stored one cleared. Another
    /// non-null handler is called and the stored one kept. With no handler, the stored one, if any,
    /// is called and cleared; passing null is how resolution steps report to the SynchronizeData
    /// caller.
    /// </summary>
    private void TriggerSynchroResultHandler(SynchroResult result, System.Action<SynchroResult> customHandler = null) {
        if (customHandler == _onSynchroResult && _onSynchroResult != null) {
            _onSynchroResult(result);
            _onSynchroResult = null;
            return;
        }
        if (customHandler != null) {
            customHandler(result);
            return;
        }
        if (_onSynchroResult != null) {
            _onSynchroResult(result);
            _onSynchroResult = null;
        }
    }

    /// <summary>
    /// An absent key yields -1 through the default string; text that does not parse as a long
    /// yields 0, because TryParse sets result to 0 on failure.
    /// </summary>
    private long GetLocalDataTimestamp() {
        long result;
        long.TryParse(UnityEngine.PlayerPrefs.GetString(LOCAL_DATA_TIMESTAMP_KEY, TIMESTAMP_NEVER_SET.ToString()), out result);
        return result;
    }

    private long GetLastSynchroTimestamp() {
        long result;
        long.TryParse(UnityEngine.PlayerPrefs.GetString(LAST_SYNCHRONIZATION_TIMESTAMP_KEY, TIMESTAMP_NEVER_SET.ToString()), out result);
        return result;
    }

    /// <summary>
    /// Logs, reports failedNotInitialized and returns false so the caller stops.
    /// </summary>
    private bool CheckForInitialization(System.Action<SynchroResult> resultHandler, string errorMessage = "") {
        if (!_initialized) {
            if (string.IsNullOrEmpty(errorMessage)) {
                errorMessage = "PersistentDataSynchro not initialized";
            }
            Debug.LogError(errorMessage);
            TriggerSynchroResultHandler(SynchroResult.failedNotInitialized, resultHandler);
            return false;
        }
        return true;
    }

    /// <summary>
    /// A missing storage object is treated like an unavailable one; this check logs at normal
    /// level, unlike the other checks.
    /// </summary>
    private bool CheckForExternalStorageAvailability(System.Action<SynchroResult> resultHandler, string errorMessage = "") {
        if (_externalStorage != null && _externalStorage.IsExternalStorageAvailable()) {
            return true;
        }
        if (string.IsNullOrEmpty(errorMessage)) {
            errorMessage = "External storage not available";
        }
        Debug.Log(errorMessage);
        TriggerSynchroResultHandler(SynchroResult.failedExternalStorageNotAvailable, resultHandler);
        return false;
    }

    private void TriggerSynchroResultHandlerAndError(SynchroResult result, System.Action<SynchroResult> resultHandler, string errorMessage = "") {
        if (!string.IsNullOrEmpty(errorMessage)) {
            Debug.LogError(errorMessage);
        }
        TriggerSynchroResultHandler(result, resultHandler);
    }

    /// <summary>
    /// Also resets _processTimedOut, so callers that stop the timeout continue from a not-timed-out
    /// state.
    /// </summary>
    private void KillProcessTimeout() {
        if (_timeoutCoroutine != null) {
            StopCoroutine(_timeoutCoroutine);
            _timeoutCoroutine = null;
        }
        _processTimedOut = false;
    }

    /// <summary>
    /// Numbering starts at 2 and each following member adds one, so failedPushTimeout is 19; 0 and
    /// 1 have no name, so default(SynchroResult) is not a named member.
    /// </summary>
    public enum SynchroResult {
        externalDataImagePulled = 2,
        localDataImagePushed,
        neverPlayedBefore,
        dataAlreadySynchronized,
        conflictExternalAndLocalDataChanged,
        conflictCantTellWhenLocalWasChanged,
        failedNoTimestamp,
        failedExternalSave,
        failedExternalRead,
        failedExternalStorageNotAvailable,
        failedNotInitialized,
        failedExternalDataEmpty,
        failedSynchroPending,
        failedPushingPending,
        failedPullingPending,
        failedSynchroTimeout,
        failedPullTimeout,
        failedPushTimeout
    }

    /// <summary>
    /// Sends every trace message to the error log.
    /// </summary>
    private static void SetDebugLog(string message) {
        Debug.LogError(message);
    }
}
}
