/*
 * Drives a progress bar under a mission name: Awake seeds the bar with the fraction stored under
 * PREFS_KEY, and SetProgressBar later sets it from a count and a maximum.
 */
using Galnovia;
using System;
using UnityEngine;

public class ProgressBarUnderMissionName : MonoBehaviour
{
    public const string PREFS_KEY = "ProgressBarUnderMissionName";

    [SerializeField] private UILabelExt missionCounter;

    private UIProgressBar progressBar;

    private void Awake()
    {
        try { progressBar = GetComponent<UIProgressBar>(); } catch (Exception e) { Debug.LogError("Componenet doesen't exist, error: " + e); }
        progressBar.value = PersistentData.GetFloat(PREFS_KEY);
    }

    /// <summary>
    /// Both counts are cast to float so the division is not integer division; a maxValue of 0 gives
    /// infinity or NaN rather than an exception.
    /// </summary>
    public void SetProgressBar(int actualValue, int maxValue)
    {
        //For example: actualValue = 3, maxValue = 8 --> progressBar.value = 0.375
        if (!string.IsNullOrEmpty(missionCounter.text) || missionCounter != null)
            progressBar.value = (float)actualValue / (float)maxValue;
    }
}
