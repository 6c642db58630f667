/*
 * Low-memory warning popup that fills in two fixed messages, fades its panel in over 0.25 seconds
 * and sends an analytics event. Hiding fades the panel out, then deactivates it, finishes the
 * outro and dispatches POPUP_CLOSED. The OK button calls Hide.
 */
using UnityEngine;
using UnityHelpers;

public class LowRamPopup : AbstractPopup
{
    public struct Event
    {
        /// <summary>
        /// Dispatched after the popup is fully hidden.
        /// </summary>
        public const string POPUP_CLOSED = "LowRamPopup.POPUP_CLOSED";
    }

    public GameObject okButton;
    public UIText message1;
    public UIText message2;
    private UIPanel panel;

    private void Awake()
    {
        panel = GetComponent<UIPanel>();
        okButton.SafeComponent<UIButtonDelegate>().onClickHandler = OnClickExit;
    }

    public void Show(int ramSize)
    {
        // When the base Show returns false, nothing is displayed here; ShowDequeuedPopup later
        // calls this overload with the stored RAM size.
        if (!Show(false, ramSize)) return;

        gameObject.SetActive(true);

        message1.text = "MINIMUM 1GB OF RAM RECOMMENDED";
        message2.text = "WE ARE SETTING LOWEST QUALITY, BUT THE GAME MAY BE UNSTABLE OR CRASH.";

        // Alpha is reset to 0 so the fade always starts from invisible; without a panel, the intro
        // finishes at once.
        if (panel) {
            panel.alpha = 0;

            var fadeIn = new FadeUIPanelTo(1f, 0.25f);
            var delegatedCall = new Call(() => OnIntroFinish());

            var sequence = new Sequence(fadeIn, delegatedCall);
            sequence.Start(gameObject);
        } else {
            OnIntroFinish();
        }

        Evt.Dispatch("GameAnalytics.ShortOnRAM");
    }

	public override void Hide()
    {
        if (panel) {
            panel.alpha = 1;

            var fadeIn = new FadeUIPanelTo(0f, 0.25f);
            // Deactivation, OnOutroFinish and the close event wait until the fade ends, in the
            // same order as the branch without a panel.
            var delegatedCall = new Call(new Call.Delegate(() => {
                gameObject.SetActive(false);
                OnOutroFinish();
                Evt.Dispatch(Event.POPUP_CLOSED);
            }));

            var sequence = new Sequence(fadeIn, delegatedCall);
            sequence.Start(gameObject);
        } else {
            gameObject.SetActive(false);
            OnOutroFinish();
            Evt.Dispatch(Event.POPUP_CLOSED);
        }
    }

    private void OnClickExit()
    {
        Hide();
    }

    protected override void ShowDequeuedPopup(object[] showParams)
    {
        // The cast below throws unless the single parameter is a boxed int.
        if (showParams != null && showParams.Length == 1) {
            // Queued popups are expected to carry a single int RAM size parameter.
            Show((int)showParams[0]);
        } else {
            DDebug.LogError("No arguments passed to AbstractPopup.Show()", LogTags.defaultTag);
            return;
        }
    }
}
