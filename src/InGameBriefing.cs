/*
 * Popup shown before a mission that shows the current mission's name and description and starts
 * the mission when OK is pressed. If the player weapon is not initialized yet, the press shows a
 * loading notice and subscribes to the weapon-initialized event, and the mission then starts from
 * that handler. Starting hides the movie strips, shows weapons and hands, tells PlayerManager the
 * go button was clicked, hides and unloads this popup, and reports the start to analytics.
 * OnDestroy also removes the subscription and hides the notice.
 */
using UnityEngine;
using UnityHelpers;
using Galnovia;

public class InGameBriefing : AbstractPopup
{	
	public UIText missionName;
	public UIText description;
	public GameObject okButton;
	/// <summary>
	/// True between a press made while the weapon loads and the weapon-initialized event; cleared
	/// again in OnPlayerWeaponInitialized.
	/// </summary>
	private bool waitingForWeapon;

	// Use this for initialization
	void Start () 
	{
		// Runs once per popup instance, in Start, not on every OnEnable.
		Evt<string>.Dispatch("GameAnalytics.NewScreenShowed", ChallengeBalance.instance.currentMission.MissionName);
        PlayerManager playerManager = MonoSingleton<PlayerManager>.instance;
		
		okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate ()
		{
            // With no player weapon at all, the press does nothing and nothing is registered, so a
            // later press can try again.
            if (playerManager.playerWeapon == null) return;
            if (!playerManager.playerWeapon.Initialized)
            {
                // A second press while loading is ignored, so the handler is registered and the
                // notice shown only once.
                if (waitingForWeapon) return;
                waitingForWeapon = true;
                // Removed both in OnPlayerWeaponInitialized and in OnDestroy, so it does not
                // outlive the popup.
                EvtBase<EvtDelegate>.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
                PopupLoader.PopupDelegate<SimpleMonit> del = delegate (SimpleMonit simpleMonit)
                {
                    simpleMonit.Show(Localization.Get("weaponNotLoadedHeader"), Localization.Get("weaponNotLoadedDsc"), false);
                };
                PopupLoader.Instance.GetPopup(del);
            }
            else
            {
                StartCurrMission();
            }
        };
    }

    private void StartCurrMission()
    {
        EnemyCommandShowHideMovieStrips.ShowHideMovieStrips(false, 0.03f);
        Evt.Dispatch("PlayerWeapon.MakeWeaponsAndHandVisible");
        MonoSingleton<PlayerManager>.instance.GoButtonClicked();
        Hide();
        Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionStarted", ChallengeBalance.instance.currentMission);
    }

    private void OnPlayerWeaponInitialized()
    {
        // Unsubscribing first means a repeated initialized event cannot start the mission a second
        // time.
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
        waitingForWeapon = false;
        HideSimpleMonit();
        StartCurrMission();
    }

    public void OnDestroy()
    {
        HideSimpleMonit();
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
    }

    void OnEnable()
	{
		// Texts are refreshed each time the popup is enabled; with no current mission the labels
		// keep their previous text.
		ChallengeMission currentMission = ChallengeBalance.instance.currentMission;
		if (currentMission != null) 
		{
			missionName.text = currentMission.LocalizedName;	
			description.text = currentMission.LocalizedDescriptionInMission;	
		}	
	}

    void HideSimpleMonit()
    {
        PopupLoader.Instance.HidePopup<SimpleMonit>();
    }

    public virtual void Show()
    {
        // When the base Show declines, the popup stays inactive; otherwise the intro is finished
        // at once, with no transition, before activation.
        if (!base.Show())
        {
            return;
        }
        OnIntroFinish();
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
        OnOutroFinish();
        // Hide is also the last step of starting the mission, so the popup is unloaded once the
        // mission begins.
        PopupLoader.Instance.UnloadPopup<InGameBriefing>();
    }
}
