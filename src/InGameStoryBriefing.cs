/*
 * Briefing panel for story missions whose OK button starts the current mission once. If the player
 * weapon is ready, the press starts at once; otherwise it shows a loading notice and waits for the
 * weapon-initialized event, and that handler hides the notice and starts. Starting hides the movie
 * strips, shows weapons and hands, tells PlayerManager the go button was clicked, deactivates this
 * panel and reports analytics.
 */
using UnityEngine;
using UnityHelpers;
using Galnovia;

public class InGameStoryBriefing : MonoBehaviour
{	
   
    public GameObject okButton;
    /// <summary>
    /// Set on the first accepted press and never cleared, so every later press is ignored.
    /// </summary>
    bool clicked = false;

	// Use this for initialization
	void Start () 
	{
		Evt<string>.Dispatch("GameAnalytics.NewScreenShowed", ChallengeBalance.instance.currentMission.MissionName);
        PlayerManager playerManager = MonoSingleton<PlayerManager>.instance;
		
		okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate ()
		{
            // A missing player weapon returns before clicked is set, so the button stays usable.
            if (playerManager.playerWeapon == null || clicked) return;
            if (!playerManager.playerWeapon.Initialized)
            {
                clicked = true;
                EvtBase<EvtDelegate>.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
                PopupLoader.PopupDelegate<SimpleMonit> del = delegate (SimpleMonit simpleMonit)
                {
                    simpleMonit.Show(Localization.Get("weaponNotLoadedHeader"), Localization.Get("weaponNotLoadedDsc"), false);
                };
                PopupLoader.Instance.GetPopup(del);
            }
            else
            {
                clicked = true;
                StartCurrMission();
            }
        };
    }

    private void StartCurrMission()
    {
        EnemyCommandShowHideMovieStrips.ShowHideMovieStrips(false, 0.03f);
        Evt.Dispatch("PlayerWeapon.MakeWeaponsAndHandVisible");
        MonoSingleton<PlayerManager>.instance.GoButtonClicked();
        // The panel is deactivated rather than unloaded, so OnDestroy does not run at this point.
        gameObject.SetActive(false);
        Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionStarted", ChallengeBalance.instance.currentMission);
    }

    private void OnPlayerWeaponInitialized()
    {
        // Unsubscribing first keeps a repeated initialized event from starting the mission twice.
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
        HideSimpleMonit();
        StartCurrMission();
    }

    public void OnDestroy()
    {
        HideSimpleMonit();
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
    }


    /// <summary>
    /// Hides the notice by obtaining the SimpleMonit popup through GetPopup and calling Hide in the
    /// callback; OnDestroy uses this too.
    /// </summary>
    void HideSimpleMonit()
    {        
        PopupLoader.PopupDelegate<SimpleMonit> del = delegate (SimpleMonit simpleMonit)
        {
            simpleMonit.Hide();
        };
        PopupLoader.Instance.GetPopup(del);
    }
}
