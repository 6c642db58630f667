/*
 * After a delay from startup, it listens for views shown after the intro. When the main menu is
 * loaded, no cooldown is running and energy is at most half the maximum, it offers free energy for
 * a rewarded video. Declining the offer, closing the ad without a reward, or having no ad
 * available starts a single cooldown that blocks further offers. A granted reward clears the
 * cooldown and offers again while energy is still below the maximum. _offerPopupPending stops
 * offers from stacking, and leaving the main menu hides the popup and clears that flag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Implements logic for offering free energy for a rewarded video, based on periodical triggers.
/// </summary>
public class AdvertSpecialOffert : UnityHelpers.MonoSingleton<AdvertSpecialOffert>
{
    /// <summary>
    /// Energy units granted per watched video; the same number is shown on the popup.
    /// </summary>
    public const int NUM_ENERGY_FOR_ADVERT = 2;
    /// <summary>
    /// Seconds to wait after Awake before offers can appear.
    /// </summary>
    public const float FREE_ENERGY_DELAY_AFTER_APP_START = 10;
    public const string SCENE_OFFER_CAN_BE_DESPLAYED_ON = "MainMenu";

    /// <summary>
    /// Set only while a cooldown runs; CanEnergyOfferBeDisplayed refuses offers while it is set.
    /// </summary>
    Coroutine _freeEnergyCooldownCoroutine;
    /// <summary>
    /// True while an offer popup is open, so a second one is not shown over it.
    /// </summary>
    bool _offerPopupPending;

    public void Awake()
    {
        StartCoroutine(DelayFreeEnergyOffering());
        SceneManager.sceneLoaded += LevelLoadedCallback;
    }

    public void OnDestroy()
    {
        EvtBase<EvtDelegate<string>>.Unregister("UIMapShowNodeAfterIntro", OnNewViewDisplayed);
        SceneManager.sceneLoaded -= LevelLoadedCallback;
    }

    public void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
    {
        // Leaving the menu hides the popup, so the pending flag is reset here; otherwise later
        // offers would stay blocked.
        if (scene.name != SCENE_OFFER_CAN_BE_DESPLAYED_ON && PopupLoader.Instance != null)
        {
            PopupLoader.Instance.HidePopup<MenuTutorialPopup>();
            _offerPopupPending = false;
        }
    }

    IEnumerator DelayFreeEnergyOffering()
    {
        yield return new WaitForSeconds(FREE_ENERGY_DELAY_AFTER_APP_START);

        EvtBase<EvtDelegate<string>>.Register("UIMapShowNodeAfterIntro", OnNewViewDisplayed);
    }

    void OnNewViewDisplayed(string viewName)
    {
        if (CanEnergyOfferBeDisplayed())
        {
            // With a maximum of 10, for example, the offer appears only at 5 energy or less.
            if (DailyChallengeController.GetCurrentEnergy() <= DailyChallengeController.GetMaxEnergy() * 0.5f)
            {
                DisplayFreeEnergyPopup(string.Format(Localization.Get("videoForAdMessage"), NUM_ENERGY_FOR_ADVERT.ToString()));
            }
        }
    }

    void SetEnergyCooldown(float cooldown)
    {
        // A running cooldown is never restarted or extended.
        if (_freeEnergyCooldownCoroutine != null)
        {
            return;
        }

        _freeEnergyCooldownCoroutine = StartCoroutine(FreeEnergyCooldown(cooldown));
    }

    IEnumerator FreeEnergyCooldown(float cooldown)
    {
        yield return new WaitForSeconds(cooldown);

        // Clearing the field lets offers appear again.
        KillFreeEnergyCooldown();
    }

    void KillFreeEnergyCooldown()
    {
        if (_freeEnergyCooldownCoroutine != null)
        {
            StopCoroutine(_freeEnergyCooldownCoroutine);
            _freeEnergyCooldownCoroutine = null;
        }
    }

    void DisplayFreeEnergyPopup(string message)
    {
        // Clearing the cooldown first lets the check in the delegate pass when this re-offers
        // after a reward.
        KillFreeEnergyCooldown();

        PopupLoader.PopupDelegate<MenuTutorialPopup> MenuPopupDelegate = delegate (MenuTutorialPopup menuPopup)
        {
            // Checked again when the popup is delivered, so no offer opens over a pending one or
            // outside the menu.
            if (!CanEnergyOfferBeDisplayed() || _offerPopupPending)
            {
                return;
            }

            bool videoAccepted = false;
            _offerPopupPending = true;

            menuPopup.Show(
                Localization.Get("freeEnergy"),
                message,
                Localization.Get("watchVideo"),
                string.Empty,
                Localization.Get("later"),
                () => {
                    // Starts a cooldown only if the watch action has not run first.
                    if (!videoAccepted)
                    {
                        SetEnergyCooldown(UserPreferences.VideoForEnergyCooldown);
                    }

                    _offerPopupPending = false;
                },
                () =>
                {
                    videoAccepted = true;
                    ShowAdForEnergy();
                    _offerPopupPending = false;
                },
                new string[] { SCENE_OFFER_CAN_BE_DESPLAYED_ON }
                );

            menuPopup.SetLightnings(NUM_ENERGY_FOR_ADVERT);
        };
        PopupLoader.Instance.GetPopup(MenuPopupDelegate);
    }

    void ShowAdForEnergy()
    {
        PopupLoader.PopupDelegate<AdvertPopup> MenuPopupDelegate = delegate (AdvertPopup advert)
        {
            bool rewardGranted = false;

            advert.Show(Adverts.Type.rewarded, "YOUR_REWARDED_AD_UNIT_ID",
                () =>
                {
                    // Adds energy one unit at a time, NUM_ENERGY_FOR_ADVERT times.
                    for (int ii = 0; ii < NUM_ENERGY_FOR_ADVERT; ++ii)
                    {
                        DailyChallengeController.AddFreeEnergy();
                    }

                    // May chain straight into another offer; see DisplayRewardGrantedPopup.
                    DisplayRewardGrantedPopup();
                    KillFreeEnergyCooldown();
                    rewardGranted = true;
                },
                () =>
                {
                    // rewardGranted keeps this path from starting a cooldown after a successful
                    // reward.
                    if (!rewardGranted)
                    {
                        SetEnergyCooldown(UserPreferences.VideoForEnergyCooldown);
                    }
                },
                () => { OnRewardedAddsNotAvailable(); },
                true
            );
        };
        PopupLoader.Instance.GetPopup(MenuPopupDelegate);
    }

    void DisplayRewardGrantedPopup()
    {
        // Below the maximum, another offer follows the reward message; at the maximum, only a
        // confirmation is shown.
        if (DailyChallengeController.GetCurrentEnergy() < DailyChallengeController.GetMaxEnergy())
        {
            DisplayFreeEnergyPopup(Localization.Get("videoadpopuprewardenergy") + "\n\n" + Localization.Get("moreVideoForAdMessage"));
        }
        else
        {
            PopupLoader.PopupDelegate<ConfirmMonit> MenuPopupDelegate = delegate (ConfirmMonit confirmMonit)
            {
                confirmMonit.Show(Localization.Get("freeEnergy"), Localization.Get("videoadpopuprewardenergy"), true);
            };
            PopupLoader.Instance.GetPopup(MenuPopupDelegate);
        }
    }

    void OnRewardedAddsNotAvailable()
    {
        PopupLoader.PopupDelegate<ConfirmMonit> MenuPopupDelegate = delegate (ConfirmMonit confirmMonit)
        {
            confirmMonit.Show(Localization.Get("freeEnergy"), Localization.Get("VideoAdPopupNoAd"), true);
        };
        PopupLoader.Instance.GetPopup(MenuPopupDelegate);

        // No ad available counts as a refusal and starts the cooldown.
        SetEnergyCooldown(UserPreferences.VideoForEnergyCooldown);
    }

    /// <summary>
    /// Both the cooldown and the current scene must allow the offer.
    /// </summary>
    bool CanEnergyOfferBeDisplayed()
    {
        if (_freeEnergyCooldownCoroutine != null)
        {
            return false;
        }

        if (!UnityHelpers.SceneHelpers.IsCurrentScene(SCENE_OFFER_CAN_BE_DESPLAYED_ON))
        {
            return false;
        }

        return true;
    }
}
