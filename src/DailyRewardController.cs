/*
 * Drives the daily reward button: a countdown label and fill circle for a fixed period measured
 * through a LocalOrServerTime stored under two keys. On enable, a coroutine animates the circle
 * over 20 frames, and only then does Update take over each frame. When the wait is over, the
 * button switches to an alert look (animation, saturation and glow) unless alert mode has been
 * disabled by event. Static helpers let other code check, label, save or reset the timer.
 */
using System.Collections;
using UnityEngine;

public class DailyRewardController : MonoBehaviour
{
    /// <summary>
    /// Every remaining-time calculation here is this period minus localOrServerTime.WaitTime, so
    /// WaitTime is treated as the seconds elapsed since the saved stamp.
    /// </summary>
    private const int WAIT_TIME_SECONDS = 14400; // 240 minutes = 4h*60min

    private static LocalOrServerTime localOrServerTime = new LocalOrServerTime("dailyRewardTimeLocal", "dailyRewardTimeServer");
    private const float AUTO_OPENBOX_TIME = 3f;
    [SerializeField]
    private UILabel timer;
    [SerializeField]
    private UISprite circlePercentageSprite;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private AlphaIntro timerPanel;

    private UISprite sprite;
    private int saturationShaderProperty;

    private bool _canUpdate = false;
    

    private readonly Color saturatedColor = Color.white;
    private readonly Color desaturatedColor = new Color(0.7f, 0.7f, 0.7f, 0.9f);

    private const int saturated = 1;
    private const int desaturated = 0;

    private bool timerWasVisible = true;
    /// <summary>
    /// -1 means no look has been applied yet, so the first Update applies one; otherwise it holds 1
    /// or 0, matching saturated and desaturated.
    /// </summary>
    private int _alerted = -1;
    private bool _alertModeEnabled = true;

    void Awake()
    {
        this.sprite = anim.GetComponent<UISprite>();
        this.saturationShaderProperty = Shader.PropertyToID("_Saturation");

        // Registered in Awake and removed in OnDestroy, so the handlers also run while the object
        // is inactive and SET_ACTIVE can switch it back on.
        EvtBase<EvtDelegate<bool>>.Register(Events.ENABLE_ALERT_MODE, OnEnableAlertMode);
        EvtBase<EvtDelegate<bool>>.Register(Events.SET_ACTIVE, OnSetActive);
    }

    private void OnSetActive(bool value)
    {
        gameObject.SetActive(value);
    }

    public void OnEnable()
    {
        _alerted = -1;

        // Update stays idle until this intro animation ends.
        StartCoroutine(AnimateFillCircle());
    }

    private IEnumerator AnimateFillCircle()
    {
        _canUpdate = false;

        // The target fill is the elapsed fraction: WaitTime 3600 gives 1 - 10800/14400 = 0.25. The
        // loop runs only while time remains, for 20 frames.
        float destination = 1f - (WAIT_TIME_SECONDS - localOrServerTime.WaitTime) / (float)WAIT_TIME_SECONDS;
        if (WAIT_TIME_SECONDS - localOrServerTime.WaitTime > 0)
        {
            for (int i = 0; i < 20; i++)
            {
                circlePercentageSprite.fillAmount = (i * destination) / 20;
                
                // The label counts down from the full period toward the real remaining time: with
                // WaitTime 3600 at step 10 it shows 14400 - 1800 = 12600 s, that is '03:30'.
                long timeLeft = WAIT_TIME_SECONDS - localOrServerTime.WaitTime * i / 20;

                long hours = timeLeft / 3600;
                long minutes = (timeLeft / 60) % 60;
                long seconds = timeLeft % 60;

                if (hours > 0)
                {
                    if (WAIT_TIME_SECONDS - localOrServerTime.WaitTime / 3600 < 1)
                    {
                        timer.text = hours.ToString("00") + "h";
                    }
                    else
                    {
                        timer.text = hours.ToString("00") + ":" + minutes.ToString("00");
                    }
                }
                else
                {
                    timer.text = minutes.ToString("00") + ":" + seconds.ToString("00");
                }

                yield return null;
            }
        }

        // Also reached at once when the reward is already available, handing control to Update.
        _canUpdate = true;
    }

    private void OnEnableAlertMode(bool value)
    {
        if (!value)
        {
            SetAlert(value);
        }
        _alertModeEnabled = value;
    }

    public static long SecondsTillNextDailyReward
    {
        get { return WAIT_TIME_SECONDS - localOrServerTime.WaitTime; }
    }

    void Update()
    {
        if (!_canUpdate)
        {
            return;
        }
        
        long waitingTime = WAIT_TIME_SECONDS - localOrServerTime.WaitTime;
        // The fill is the elapsed fraction, which exceeds 1 once the wait is over.
        circlePercentageSprite.fillAmount = (1f - (waitingTime / (float)WAIT_TIME_SECONDS));

        // Ready only below zero; exactly zero still takes the countdown branch, matching
        // CheckDaily's strict comparison.
        if (waitingTime < 0)
        {
            timer.text = "00:00";

            if (_alerted != saturated)
            {
                SetAlert(true);
            }

            // Hides the panel once per switch to ready, while the waiting branch reactivates it
            // every frame.
            if (timerWasVisible)
            {
                timerPanel.Hide();
                timerWasVisible = false;
            }
        }
        else
        {
            long hours = waitingTime / 3600;
            long minutes = (waitingTime / 60) % 60;
            long seconds = waitingTime % 60;

            if (hours > 0)
            {
                timer.text = hours.ToString("00") + ":" + minutes.ToString("00");
            }
            else
            {
                timer.text = minutes.ToString("00") + ":" + seconds.ToString("00");
            }

            if (_alerted != desaturated)
            {
                SetAlert(false);
            }

            timerPanel.gameObject.SetActive(true);
            timerWasVisible = true;
        }
    }

    public void OnDestroy()
    {
        EvtBase<EvtDelegate<bool>>.Unregister(Events.ENABLE_ALERT_MODE, OnEnableAlertMode);
        EvtBase<EvtDelegate<bool>>.Unregister(Events.SET_ACTIVE, OnSetActive);
    }

    private void SetAlert(bool value)
    {
        // Turning the alert on is blocked while alert mode is disabled; turning it off always goes
        // through, which OnEnableAlertMode uses to clear it.
        if (value && !_alertModeEnabled)
        {
            return;
        }
        GlowFreeBonus.isGlow = value;
        anim.SetBool("Animate", value);
        sprite.color = value ? saturatedColor : desaturatedColor;
        sprite.material.SetFloat(saturationShaderProperty, value ? saturated : desaturated);
        _alerted = value ? 1 : 0;
    }

    public static void SaveDailyTime()
    {
        localOrServerTime.SaveTimeStamp();
    }

    void OnClick()
    {
        UIMap.Show("crates", null);
    }

    public static bool CheckDaily()
    {
        if (localOrServerTime.WaitTime > WAIT_TIME_SECONDS)
        {
            return true;
        }

        return false;
    }

    public static string TimeLabel()
    {
        long timeRemaining = WAIT_TIME_SECONDS - localOrServerTime.WaitTime;
        timeRemaining = timeRemaining < 0 ? 0 : timeRemaining;
        // Clamped at zero and printed as hours:minutes:seconds, with hours not wrapped, so 3725 s
        // gives '01:02:05'.
        return string.Format("{0:00}:{1:00}:{2:00}", (int)(timeRemaining / 3600), (int)((timeRemaining / 60) % 60), (int)(timeRemaining % 60));
    }

    public static void ResetTimer()
    {
        localOrServerTime.ResetTimeStamps();
    }

    public struct Events
    {
        public const string ENABLE_ALERT_MODE = "DailyRewardController.ENABLE_ALERT_MODE";
        public const string SET_ACTIVE = "DailyRewardController.SET_ACTIVE";
    }
}
