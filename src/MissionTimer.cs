/*
 * A mission clock that counts up from zero or down from a given duration, driven by string events.
 * Awake registers the enable, disable, start, countdown and stop handlers. Each start handler sets
 * Time and the mode, then restarts UpdateTimer. That loop advances Time on unpaused frames, sets
 * the Animator's warning and time-up flags, and writes the label. In countdown mode the finished
 * callback runs once, when Time reaches zero. OnDestroy clears the static instance and unregisters
 * the same handlers.
 */
using System;
using System.Collections;
using UnityEngine;

public class MissionTimer : MonoBehaviour
{
    public const string enableEvent = "MissionTimer.enable";

    public const string disableEvent = "MissionTimer.disable";

    public const string startTimerEvent = "MissionTimer.startTimer";

    public const string startCountdownEvent = "MissionTimer.startCountdown";

    public const string stopTimerEvent = "MissionTimer.stopTimer";

    /// <summary>
    /// When fewer than 4 seconds remain in a countdown, the TimeIsUpWarning animator flag is set.
    /// </summary>
    private const float timeIsUpAnimTimeThreshold = 4f;

    public GameObject content;

    public UILabel secondsLabel;

    public AudioSource threeSecoundsLeftSound;

    public AudioSource twoSecoundsLeftSound;

    public AudioSource oneSecoundLeftSound;

    public AudioSource timesUpSound;

    private Animator animator;

    private readonly int timeIsUpWarningAnimHash = Animator.StringToHash("TimeIsUpWarning");

    private readonly int timeIsUpAnimHash = Animator.StringToHash("TimeIsUp");

    private bool countdown;

    private Action onCountdownFinished;

    /// <summary>
    /// Handle to the running loop. RestartUpdateTimer stops it before starting a new one, so only
    /// one loop changes Time.
    /// </summary>
    private Coroutine updateTimerCoroutine;

    public static MissionTimer ActiveInstance { get; private set; }

    /// <summary>
    /// Seconds elapsed or seconds remaining, depending on the mode. Its setter is public, and the
    /// loop reads it every frame.
    /// </summary>
    public float Time { get; set; }

    private void Awake()
    {
        MissionTimer.ActiveInstance = this;

        EvtBase<EvtDelegate>.Register(enableEvent,
                                      new EvtDelegate(OnEnableTimerEvent));
        EvtBase<EvtDelegate>.Register(disableEvent,
                                      new EvtDelegate(OnDisableTimerEvent));
        EvtBase<EvtDelegate>.Register(startTimerEvent,
                                      new EvtDelegate(OnStartTimerEvent));
        EvtBase<EvtDelegate<float, Action>>.Register(startCountdownEvent,
                                                     new EvtDelegate<float, Action>(OnStartCountdownTimerEvent));
        EvtBase<EvtDelegate>.Register(stopTimerEvent,
                                      new EvtDelegate(OnStopTimerEvent));

        // The Animator must be on the same GameObject; countdown mode uses it without a null
        // check.
        this.animator = base.GetComponent<Animator>();
    }

    private void OnDestroy()
    {
        MissionTimer.ActiveInstance = null;

        EvtBase<EvtDelegate>.Unregister(enableEvent,
                                        new EvtDelegate(OnEnableTimerEvent));
        EvtBase<EvtDelegate>.Unregister(disableEvent,
                                        new EvtDelegate(OnDisableTimerEvent));
        EvtBase<EvtDelegate>.Unregister(startTimerEvent,
                                        new EvtDelegate(OnStartTimerEvent));
        EvtBase<EvtDelegate<float, Action>>.Unregister(startCountdownEvent,
                                                       new EvtDelegate<float, Action>(OnStartCountdownTimerEvent));
        EvtBase<EvtDelegate>.Unregister(stopTimerEvent,
                                        new EvtDelegate(OnStopTimerEvent));
    }

    private void OnStartTimerEvent()
    {
        this.Time = 0f;
        this.countdown = false;

        // Each start event replaces any running update loop so only one loop changes Time.
        RestartUpdateTimer();
    }

    private void RestartUpdateTimer()
    {
        if (this.updateTimerCoroutine != null)
        {
            this.StopCoroutine(this.updateTimerCoroutine);
        }
        this.updateTimerCoroutine = this.StartCoroutine(UpdateTimer());
    }

    private void OnStartCountdownTimerEvent(float duration, Action onCountdownFinished)
    {
        this.Time = duration;
        this.countdown = true;

        this.onCountdownFinished = onCountdownFinished;

        RestartUpdateTimer();
    }

    private void OnStopTimerEvent()
    {
        // Stops every coroutine on this component, including the countdown sounds, not just the
        // update loop. Time and the label keep their last values.
        base.StopAllCoroutines();
    }

    private IEnumerator UpdateTimer()
    {
        while (true)
        {
            // Yielding first means the first change comes on the frame after a start event.
            yield return null;

            // While PlayerManager.instance.paused is true, neither Time nor the label changes, so
            // the clock freezes.
            if (false == PlayerManager.instance.paused)
            {
                if (this.countdown)
                {
                    this.Time -= UnityEngine.Time.deltaTime;
                    // Clamped at zero: with 0.01 s left and a 0.02 s frame, Time becomes 0, not
                    // -0.01.
                    this.Time = Mathf.Max(this.Time, 0f);

                    this.animator.SetBool(this.timeIsUpWarningAnimHash, (this.Time < timeIsUpAnimTimeThreshold));

                    if (0f >= this.Time)
                    {
                        this.animator.SetBool(this.timeIsUpAnimHash, true);
                        // The label is refreshed before the callback, so it already reads zero
                        // when the callback runs.
                        UpdateLabels();

                        if (onCountdownFinished != null)
                        {
                            Action finished = this.onCountdownFinished;
                            // Cleared before the call so the callback fires only once even though
                            // the loop keeps running at zero.
                            this.onCountdownFinished = null;
                            finished();
                        }
                    }
                    else
                    {
                        this.animator.SetBool(this.timeIsUpAnimHash, false);
                    }
                }
                else
                {
                    this.Time += UnityEngine.Time.deltaTime;
                }

                UpdateLabels();
            }
        }
    }

    private void UpdateLabels()
    {
        // Seconds are truncated to whole milliseconds, so 12.3456 s becomes 12345.
        float time = Mathf.Max(this.Time, 0f);

        //FormatTimeScore takes time in milliseconds so we multiply it by 1000 to convert it in milliseconds
        this.secondsLabel.text = ShootingRangeLeaderboardScoreView.FormatTimeScore((int)(time * 1000f));
    }

    public void Evt_ThreeSecondsLeft()
    {
        // Plays three, two, one and time's-up sounds, one second apart, over 3 s in total.
        base.StartCoroutine(PlayCountdownSounds());
    }

    private IEnumerator PlayCountdownSounds()
    {
        // One WaitForSeconds object is reused for all three waits.
        var waitOneSecond = new WaitForSeconds(1f);

        this.threeSecoundsLeftSound.Play();
        yield return waitOneSecond;

        this.twoSecoundsLeftSound.Play();
        yield return waitOneSecond;

        this.oneSecoundLeftSound.Play();
        yield return waitOneSecond;

        this.timesUpSound.Play();
    }

    private void OnEnableTimerEvent()
    {
        this.content.SetActive(true);
    }

    private void OnDisableTimerEvent()
    {
        this.content.SetActive(false);
    }
}
