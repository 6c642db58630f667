/*
 * Colors one step of an upgrade bar by state: white when upgraded, the inactive color when not,
 * and the active color when marked to upgrade now or upgrading. The two upgrading states pulse the
 * color every 0.01 seconds until another state call or OnDisable cancels the repeat.
 */
using Galnovia.AnimEngine;
using UnityEngine;
using UnityEngine.UI;
using UnityHelpers;

public class UpgradeStepUI : MonoBehaviour
{
    public UIWidget step;

    private static Color inactiveColor = PredefinedColor.GetColor(PredefinedColor.COLOR.STEP_INACTIVE);
    private static Color activeColor = PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN);

    public AnimationCurve curve;

    private const float invokeRepeatRate = 0.01f;
    private bool active;

    private bool lastToUpgradeNow;

    public void SetAsUpgraded(bool animate = false)
    {
        // The impact animation, followed by a sprite blink, plays on request or when this step was
        // last marked to upgrade now.
        if (animate || lastToUpgradeNow)
        {
            UIImpactAnim anim = step.gameObject.SafeComponent<UIImpactAnim>();
            anim.SetAnimationParams(5f, 0.4f, (GameObject)null);
            anim.OnFinished = () => { step.gameObject.SafeComponent<UISpriteBlink>().Play(); };
            anim.Play();
        }
        step.color = Color.white;
        CancelInvoke("UpdateUpgradingStep");
        lastToUpgradeNow = false;
    }

    public void SetAsNotUpgraded()
    {
        step.color = inactiveColor;
        CancelInvoke("UpdateUpgradingStep");
    }

    public void SetAsToUpgradeNow(bool animate = false)
    {
        step.color = activeColor;
        CancelInvoke("UpdateUpgradingStep");
        lastToUpgradeNow = true;
    }

    public void SetAsUpgrading()
    {
        step.color = activeColor;
        CancelInvoke("UpdateUpgradingStep");
        active = false;
        // Cancelling before InvokeRepeating keeps only one repeat running when an upgrading state
        // is set again.
        InvokeRepeating("UpdateUpgradingStep", invokeRepeatRate, invokeRepeatRate);
    }

    public void SetAsUpgradingActive()
    {
        step.color = activeColor;
        CancelInvoke("UpdateUpgradingStep");
        active = true;
        InvokeRepeating("UpdateUpgradingStep", invokeRepeatRate, invokeRepeatRate);
    }

    private void UpdateUpgradingStep()
    {
        // better have no InvokeRepeat for ping pong, but
        // we already have timer for it, and it should work
        float t = curve.Evaluate(Mathf.PingPong(Time.time, 1f));
        // PingPong sweeps time from 0 to 1 and back every two seconds, and the curve maps it to t.
        // For example, t = 0.25 gives a quarter active color plus three quarters black when
        // active, or three quarters inactive color when not.
        step.color = activeColor * t + (active ? Color.black : inactiveColor) * (1 - t);
    }

    private void OnDisable()
    {
        CancelInvoke("UpdateUpgradingStep");
    }
}
