/*
 * Plays the role of both the external store and the clock in the editor, implementing
 * IExternalStorage and ITimestamp on one component that PersistentDataSynchro can find with
 * GetComponent. Each storage call answers through a coroutine after a half-second delay, and the
 * store becomes available half a second after Start. The uploaded image lives in PlayerPrefs as
 * numbered key/value pairs for each value type, with a count per type, and its timestamp is kept
 * under its own key. Turning InternetConnection off makes the store and the clock's availability
 * check report unavailable.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityHelpers;

namespace Galnovia.dataSynchro {
public class PersistentDataSynchroEditorTest : MonoBehaviour, IExternalStorage, ITimestamp {
    private const float EXTERNAL_STORAGE_AVAILABLE_DELAY = 0.5f;
    private const float LAST_UPDATE_TIMESTAMP_DELAY = 0.5f;
    private const float GET_APP_DATA_IMAGE_DELAY = 0.5f;
    private const float SET_APP_DATA_IMAGE_DELAY = 0.5f;

    private const string LAST_UPDATE_TIMESTAMP_KEY = "PersistentDataSynchroEditorTest.LAST_UPDATE_TIMESTAMP_KEY";
    private const string INT_KEY_KEY = "SynchroTest.INT_KEY_KEY_";
    private const string INT_VALUE_KEY = "SynchroTest.INT_VALUE_KEY_";
    private const string FLOAT_KEY_KEY = "SynchroTest.FLOAT_KEY_KEY_";
    private const string FLOAT_VALUE_KEY = "SynchroTest.FLOAT_VALUE_KEY_";
    private const string STRING_KEY_KEY = "SynchroTest.STRING_KEY_KEY_";
    private const string STRING_VALUE_KEY = "SynchroTest.STRING_VALUE_KEY_";

    /// <summary>
    /// Stays false until IsExternalStorageAvailableDelay has run after Start.
    /// </summary>
    private bool _isExternalStorageAvailable = false;

    /// <summary>
    /// Can be set from outside to simulate a lost connection; it gates both
    /// IsExternalStorageAvailable and IsTimestampAvailable.
    /// </summary>
    private bool _internetAvailable = true;
    public bool InternetConnection {
        get { return _internetAvailable; }
        set { _internetAvailable = value; }
    }

    #region Unity Events
    public void Start() {
        StartCoroutine(IsExternalStorageAvailableDelay());
    }
    #endregion

    private IEnumerator IsExternalStorageAvailableDelay() {
        yield return new WaitForSeconds(EXTERNAL_STORAGE_AVAILABLE_DELAY);
        _isExternalStorageAvailable = true;
    }

    public bool IsExternalStorageAvailable() {
        if (_isExternalStorageAvailable && _internetAvailable) {
            return true;
        }
        return false;
    }

    public void GetLastUpdateTimestamp(System.Action<long> onTimestampReceived) {
        StartCoroutine(GetLastUpdateTimestampDelay(onTimestampReceived));
    }

    /// <summary>
    /// Returns -1 if nothing was ever uploaded, matching the synchroniser's never-set value; an
    /// unparsable string gives 0.
    /// </summary>
    private IEnumerator GetLastUpdateTimestampDelay(System.Action<long> onTimestampReceived) {
        yield return new WaitForSeconds(LAST_UPDATE_TIMESTAMP_DELAY);
        long timestamp;
        long.TryParse(PlayerPrefs.GetString(LAST_UPDATE_TIMESTAMP_KEY, (-1).ToString()), out timestamp);
        onTimestampReceived(timestamp);
    }

    public void GetAppDataImage(Action<Dictionary<string, object>> onAppDataImageReceived) {
        StartCoroutine(GetAppDataImageDelay(onAppDataImageReceived));
    }

    /// <summary>
    /// Rebuilds the dictionary from the stored pairs, ints first, then floats, then strings, using
    /// the stored counts. A missing key name reads as "error_never_set", and a missing value reads
    /// as -1 or that same text. Dictionary.Add throws on a repeated key, so names must be unique
    /// across all three types.
    /// </summary>
    private IEnumerator GetAppDataImageDelay(Action<Dictionary<string, object>> onAppDataImageReceived) {
        yield return new WaitForSeconds(GET_APP_DATA_IMAGE_DELAY);

        var imageData = new Dictionary<string, object>();
        string errorMessage = "error_never_set";
        int numInts = NumIntObjects;

        for (int i = 0; i < numInts; i++) {
            imageData.Add(PlayerPrefs.GetString(INT_KEY_KEY + i, errorMessage), PlayerPrefs.GetInt(INT_VALUE_KEY + i, -1));
        }
        numInts = NumFloatObjects;
        for (int i = 0; i < numInts; i++) {
            imageData.Add(PlayerPrefs.GetString(FLOAT_KEY_KEY + i, errorMessage), PlayerPrefs.GetFloat(FLOAT_VALUE_KEY + i, -1));
        }
        numInts = NumStringObjects;
        for (int i = 0; i < numInts; i++) {
            imageData.Add(PlayerPrefs.GetString(STRING_KEY_KEY + i, errorMessage), PlayerPrefs.GetString(STRING_VALUE_KEY + i, errorMessage));
        }

        onAppDataImageReceived(imageData);
    }

    public void SetAppDataImage(Dictionary<string, object> dataImage, long timestamp, Action<bool> onAppDataImageSet) {
        StartCoroutine(SetAppDataImageDelay(dataImage, timestamp, onAppDataImageSet));
    }

    /// <summary>
    /// Writes the timestamp first, then removes previous entries using the old counts, then writes
    /// each entry under the next index for its type. Example: {a: 1, b: 2.5f, c: "x"} gives index 0
    /// in each group and counts of 1, 1, 1. The type test is exact, so a long, double or bool
    /// throws, and a null value fails at GetType. The coroutine then stops before the counts are
    /// written and without calling onAppDataImageSet, leaving the counts at 0 from DeleteAll.
    /// </summary>
    private IEnumerator SetAppDataImageDelay(Dictionary<string, object> dataImage, long timestamp, Action<bool> onAppDataImageSet) {
        yield return new WaitForSeconds(SET_APP_DATA_IMAGE_DELAY);
        PlayerPrefs.SetString(LAST_UPDATE_TIMESTAMP_KEY, timestamp.ToString());
        DeleteAll();

        int intsIndex = 0;
        int floatsIndex = 0;
        int stringsIndex = 0;

        foreach (var pair in dataImage) {
            object currValueObject = pair.Value;
            if (currValueObject.GetType() == typeof(int)) {
                PlayerPrefs.SetString(INT_KEY_KEY + intsIndex, pair.Key);
                PlayerPrefs.SetInt(INT_VALUE_KEY + intsIndex, (int) currValueObject);
                ++intsIndex;
            }
            else if (currValueObject.GetType() == typeof(float)) {
                PlayerPrefs.SetString(FLOAT_KEY_KEY + floatsIndex, pair.Key);
                PlayerPrefs.SetFloat(FLOAT_VALUE_KEY + floatsIndex, (float) currValueObject);
                ++floatsIndex;
            }
            else if (currValueObject.GetType() == typeof(string)) {
                PlayerPrefs.SetString(STRING_KEY_KEY + stringsIndex, pair.Key);
                PlayerPrefs.SetString(STRING_VALUE_KEY + stringsIndex, (string) currValueObject);
                ++stringsIndex;
            }
            else {
                throw new Exception("Only string int and float can be saved in test mode");
            }
        }

        NumIntObjects = intsIndex;
        NumFloatObjects = floatsIndex;
        NumStringObjects = stringsIndex;

        onAppDataImageSet(true);
    }

    /// <summary>
    /// The loops need the counts from before they are reset, so they run first and the counts are
    /// zeroed last.
    /// </summary>
    private void DeleteAll() {
        int numInts = NumIntObjects;
        for (int i = 0; i < numInts; i++) {
            PlayerPrefs.DeleteKey(INT_KEY_KEY + i);
            PlayerPrefs.DeleteKey(INT_VALUE_KEY + i);
        }
        numInts = NumFloatObjects;
        for (int i = 0; i < numInts; i++) {
            PlayerPrefs.DeleteKey(FLOAT_KEY_KEY + i);
            PlayerPrefs.DeleteKey(FLOAT_VALUE_KEY + i);
        }
        numInts = NumStringObjects;
        for (int i = 0; i < numInts; i++) {
            PlayerPrefs.DeleteKey(STRING_KEY_KEY + i);
            PlayerPrefs.DeleteKey(STRING_VALUE_KEY + i);
        }
        NumIntObjects = 0;
        NumFloatObjects = 0;
        NumStringObjects = 0;
    }

    private const string KEY_NUM_INT_VALUES = "PersistentDataSynchroEditorTest.numintvalues";
    /// <summary>
    /// An absent count reads as 0, so empty PlayerPrefs behave as an empty image.
    /// </summary>
    private int NumIntObjects {
        get { return PlayerPrefs.GetInt(KEY_NUM_INT_VALUES); }
        set { PlayerPrefs.SetInt(KEY_NUM_INT_VALUES, value); }
    }
    private const string KEY_NUM_FLOAT_VALUES = "PersistentDataSynchroEditorTest.NumFloatObjects";
    private int NumFloatObjects {
        get { return PlayerPrefs.GetInt(KEY_NUM_FLOAT_VALUES); }
        set { PlayerPrefs.SetInt(KEY_NUM_FLOAT_VALUES, value); }
    }
    private const string KEY_NUM_STRING_VALUES = "PersistentDataSynchroEditorTest.NumStringObjects";
    private int NumStringObjects {
        get { return PlayerPrefs.GetInt(KEY_NUM_STRING_VALUES); }
        set { PlayerPrefs.SetInt(KEY_NUM_STRING_VALUES, value); }
    }

    #region implements ITimestamp
    /// <inheritdoc />
    public bool IsTimestampAvailable() {
        // Depends only on InternetConnection; whether GetTimestamp has a value depends on the
        // GetTimeStamp singleton.
        if (_internetAvailable) {
            return true;
        }
        return false;
    }

    /// <inheritdoc />
    public long GetTimestamp() {
        // Gives -1 until the GetTimeStamp singleton reports IsSync, so PersistentDataSynchro keeps
        // polling until then.
        if (MonoSingleton<GetTimeStamp>.instance.IsSync) {
            return MonoSingleton<GetTimeStamp>.instance.RawTimeStamp;
        }
        return -1;
    }
    #endregion
}
}
