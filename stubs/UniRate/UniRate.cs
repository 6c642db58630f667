// Stand-in for the UniRate rating-prompt plugin (UniRate): records the calls; no prompt is shown, so no answer event fires.
using System;
using System.Collections.Generic;

/// <summary>
/// PromptIfNetworkAvailable is recorded; with no network and no user here no prompt appears, so
/// OnUserAttemptToRate, OnUserDeclinedToRate and OnUserWantReminderToRate keep their handlers and never fire.
/// </summary>
public class UniRate
{
    static UniRate instance;

    /// <summary>The calls made in this run, oldest first.</summary>
    public static readonly List<string> Recorded = new List<string>();

    public static UniRate Instance
    {
        get
        {
            if (instance == null) instance = new UniRate();
            return instance;
        }
    }

    public event Action OnUserAttemptToRate;
    public event Action OnUserDeclinedToRate;
    public event Action OnUserWantReminderToRate;

    public void PromptIfNetworkAvailable()
    {
        lock (Recorded) Recorded.Add("PromptIfNetworkAvailable()");
    }
}
