/*
 * Shows a scene-wide reward popup with a title, a description and an amount, fading its panel in
 * on show and out on hide. The static accessor returns the instance cached by Awake, or else finds
 * the object named "Popup - Reward" and caches its component. Show stores the amount, activates
 * the object and runs UpdateView, which points both buttons at Hide, sets the currency icons to
 * soft and writes the amount label.
 */
using UnityEngine;

using UnityHelpers;
using FyberPlugin;

public class RewardPopup : MonoBehaviour
{
    public static RewardPopup Instance
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }

            // When nothing is cached yet, the popup is looked up by object name; if that fails, an
            // error is logged and null is returned.
            var holder = GameObject.Find("Popup - Reward");

            if (holder != null)
            {
                instance = holder.GetComponent<RewardPopup>();
                return instance;
            }

            DDebug.LogError("No reward popup on the scene!", LogTags.defaultTag);
            return null;
        }
    }

    private static RewardPopup instance = null;

    public GameObject okButton;
    public GameObject exitButton;
    public CurrencyIcon[] currencyIcons;
    public UIText labelNeededCurency;
    public GameObject rewardTextLabel;
    public GameObject rewardTitleLabel;
    public GameObject toDisable;

    private UIPanel panel;

    private EvtDelegate _onSuccess;
    private int rewardResources;
    private bool _currencyIsSoft = true;

    void Awake()
    {
        instance = this;

        // The root starts hidden while each direct child is activated, so a later SetActive(true)
        // on the root reveals all content at once.
        gameObject.SetActive(false);
        foreach (Transform t in gameObject.transform)
        {
            t.gameObject.SetActive(true);
        }

        panel = GetComponent<UIPanel>();
    }

    void OnDisable()
    {
        if (this.toDisable != null)
        {
            this.toDisable.SetActive(false);
        }
    }

    public void Show(string title, string rewardFor, int coinsCount)
    {
        this.rewardResources = coinsCount;
        gameObject.SetActive(true);

        if (!UpdateView())
        {
            gameObject.SetActive(false);
            return;
        }

        if (panel)
        {
            // Resetting alpha to 0 makes the 0.25 second fade always run from transparent to
            // opaque.
            panel.alpha = 0f;

            var showAction = new FadeUIPanelTo(1f, .25f);
            showAction.Start(gameObject);
        }

        rewardTextLabel.GetComponent<UIText>().text = rewardFor;
        rewardTitleLabel.GetComponent<UIText>().text = title;
    }


    public void Hide()
    {
        if (panel)
        {
            panel.alpha = 1f;

            var fadeAction = new FadeUIPanelTo(0f, .25f);
            // The object is deactivated only after the fade finishes, so the panel stays visible
            // until it reaches alpha 0.
            var disableAction = new Call(() => {
                gameObject.SetActive(false);
            });

            var sequence = new Sequence(fadeAction, disableAction);
            sequence.Start(gameObject);
        }
        else
            gameObject.SetActive(false);
    }

    bool UpdateView()
    {
        okButton.SafeComponent<UIButtonDelegate>().onClickHandler = OnClickExit;
        exitButton.SafeComponent<UIButtonDelegate>().onClickHandler = OnClickExit;

        foreach (CurrencyIcon ci in currencyIcons)
        {
            if (ci != null)
                ci.SetSoft(_currencyIsSoft);
        }

        // The amount is written as a plain integer, so 250 shows as "250".
        labelNeededCurency.text = rewardResources.ToString();

        rewardTextLabel.SetActive(true);

        return true;
    }
    void OnClickExit()
    {
        Hide();
    }

    void Clean()
    {
        _onSuccess = null;
        rewardResources = 0;
        _currencyIsSoft = true;
    }
}
