/*
 * Drives a challenge button's timer label and trial icon from WeaponTrialMissionTimer. Each frame,
 * while a countdown runs, it shows the remaining time and greys the icon. At zero it hides the
 * timer panel once, resets the label and restores icon saturation. An event can switch active mode
 * off, which greys the timer and keeps the icon from being recoloured or marked active.
 */
using UnityEngine;

public class ChallengeButton : MonoBehaviour
{

    private const int saturated = 1;
    private const int desaturated = 0;
    public UISprite trialIcon;
    public UILabel timer;
    public AlphaIntro timerPanel;

    private bool wasActive;

    private readonly Color saturatedColor = Color.white;
    private readonly Color desaturatedColor = new Color(0.7f, 0.7f, 0.7f, 0.9f);
    private int saturationShaderProperty;
    private ButtonActiveIndicator _activeIndicator;
    private bool _activeModeEnabled = true;

    void Awake()
    {
        saturationShaderProperty = Shader.PropertyToID("_Saturation");
        _activeIndicator = GetComponent<ButtonActiveIndicator>();

        EvtBase<EvtDelegate<bool>>.Register(Events.ENABLE_ACTIVE_MODE, OnEnableActiveMode);
    }

    private void OnEnableActiveMode(bool value)
    {
        _activeModeEnabled = value;

        if (!_activeModeEnabled)
        {
            if (_activeIndicator != null)
            {
                _activeIndicator.SetVisuallyInactive();
            }
            timer.color = desaturatedColor;
        }
        else
        {
            timer.color = saturatedColor;
        }
    }

    void OnEnable()
    {
        timerPanel.gameObject.SetActive(WeaponTrialMissionTimer.TimeUntilNextMission > 0);
        // Update is called directly so the label and icon are correct on the first visible frame.
        Update();
    }

    public void OnDestroy()
    {
        EvtBase<EvtDelegate<bool>>.Unregister(Events.ENABLE_ACTIVE_MODE, OnEnableActiveMode);
    }

    void Update()
    {
        long time = WeaponTrialMissionTimer.TimeUntilNextMission;
        if (time > 0)
        {
            // Treating time as seconds, 3725 gives 1 hour, 2 minutes and 5 seconds and shows
            // "01:02"; under an hour it shows minutes and seconds instead.
            long hours = time / 60 / 60;
            long minutes = time / 60 - hours * 60;
            long seconds = time - (minutes * 60) - (hours * 60 * 60);

            if (hours > 0)
            {
                timer.text = hours.ToString("00") + ":" + minutes.ToString("00");
            }
            else
            {
                timer.text = minutes.ToString("00") + ":" + seconds.ToString("00");
            }

            wasActive = true;

            timerPanel.gameObject.SetActive(true);

            trialIcon.color = desaturatedColor;
            trialIcon.material.SetFloat(saturationShaderProperty, desaturated);
        }
        else
        {
            // wasActive makes Hide run only on the frame the countdown ends, not on every later
            // frame.
            if (wasActive)
            {
                timerPanel.Hide();
            }
            wasActive = false;
            timer.text = "00:00";

            if (_activeModeEnabled)
            {
                if (_activeIndicator != null)
                {
                    _activeIndicator.SetVisuallyActive(ChallengeMission.Type.weaponTrial);
                }

                trialIcon.color = saturatedColor;
            }

            // Saturation is restored even with active mode off; only the colour and the active
            // marker depend on it.
            trialIcon.material.SetFloat(saturationShaderProperty, saturated);
        }
    }

    public struct Events
    {
        public const string ENABLE_ACTIVE_MODE = "ChallengeButton.ENABLE_ACTIVE_MODE";
    }
}
