/*
 * Guides a new player through the arsenal menu by highlighting the upgrade, skip or play button.
 * Start hooks the upgrade and both skip buttons to hide the current hint and the play button to
 * end hinting. It starts the polling coroutine only while UserPreferences.NumberOfTooltips is
 * above zero. Every refreshRate seconds the coroutine compares the current weapon's power with a
 * target mission's recommended power: a weapon that is too weak selects upgrade or skip by arsenal
 * state, and one strong enough selects play. After the tutorial the chosen button blinks; before
 * it, a MenuTutorialStep highlight is shown instead.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityHelpers;

public class UpgradesTooltipsManager : MonoBehaviour
{
    [SerializeField] private GameObject _UpgradeButton;
    [SerializeField] private GameObject _SkipButton;
    [SerializeField] private GameObject _FreeSkipButton;
    [SerializeField] private GameObject _PlayButton;

    [SerializeField] private GameObject _Arsenal;

    /// <summary>
    /// Weapon seen on the previous pass; a change hides any hint so that it is re-evaluated for the
    /// new weapon.
    /// </summary>
    private WeaponItem lastCurrentWeapon;
    private Coroutine tooltipingCoroutine;
    private bool tooltipingActive = true;
    private float refreshRate = 0.3f;

    void Start()
    {

        _UpgradeButton.GetComponent<Button>().onClick.AddListener(HideStep);
        _SkipButton.GetComponent<Button>().onClick.AddListener(HideStep);
        _FreeSkipButton.GetComponent<Button>().onClick.AddListener(HideStep);
        _PlayButton.GetComponent<Button>().onClick.AddListener(FinishTooltiping);

        if (UserPreferences.NumberOfTooltips > 0)
        {
            tooltipingCoroutine = StartCoroutine(UpdateTooltips());
        }
    }

    //method manages tooltiping - shows important hints for beginner player (throughout menu)
    IEnumerator UpdateTooltips()
    {
        yield return null;
        while(tooltipingActive)
        {
            // While the arsenal is hidden, the loop idles without touching any hints.
            if(!_Arsenal.activeInHierarchy)
            {
                yield return new WaitForSeconds(refreshRate);
                continue;
            }


            WeaponItem currentWeapon = null;
            if (ArsenalUI.instance)
            {
                currentWeapon = ArsenalUI.instance.CurrentWeapon;
            }
            if (currentWeapon == null) //wait for initialization
            {
                yield return new WaitForSeconds(refreshRate);
                continue;
            }

            if (lastCurrentWeapon != currentWeapon) //hide tooltips for each new weapon
            {
                HideStep();
            }

            // no challenge mission viewed yet
            if ((ChallengeMissionSlot.instance == null || ChallengeMissionSlot.instance.LastViewedMission == null) && TutorialManager.TutorialPassed())
            {
                yield return new WaitForSeconds(refreshRate);
                continue; 
            }

            // Once the tutorial is passed, the last viewed challenge mission is the target, which
            // the check above guarantees is non-null; before that, the third mission of the first
            // mission set is used.
            ChallengeMission missionToUpgradeTo = TutorialManager.TutorialPassed() ? ChallengeMissionSlot.instance.LastViewedMission : UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets[0].missions[2];
            // Skipping while a tutorial step is active stops the same highlight from being shown
            // again on every pass.
            if (currentWeapon.WeaponPower < missionToUpgradeTo.RecommendedWeaponPower && !MenuTutorialStep.StepActive)//check if player have enough power in the weapon for the challenging mission to proceed
            {
                ArsenalExtendedStates currentarsenalState = ArsenalUI.instance._currentArsenalState;
                if (currentarsenalState == ArsenalExtendedStates.equipped)
                {
                    if (TutorialManager.TutorialPassed())
                    {
                        _UpgradeButton.SafeComponent<UguiBlinker>();
                    }
                    else
                    {
                        // Before the tutorial is passed, a tutorial step highlights the button,
                        // and clicking the highlight invokes the button's own onClick.
                        MenuTutorialStep.Instance.Show(_UpgradeButton, true, 0.01f, 0.05f, delegate
                        {
                            _UpgradeButton.GetComponent<Button>().onClick.Invoke();
                        });
                    }
                }
                else if (currentarsenalState == ArsenalExtendedStates.delivery)
                {
                    if (TutorialManager.TutorialPassed())
                    {
                        _SkipButton.SafeComponent<UguiBlinker>();
                        _FreeSkipButton.SafeComponent<UguiBlinker>();
                    }
                    else
                    {
                        MenuTutorialStep.Instance.Show(_SkipButton, true, 0.01f, 0.05f, delegate
                        {
                            _SkipButton.GetComponent<Button>().onClick.Invoke();
                        });
                    }
                }
                else
                {
                    // Other arsenal states have no matching button, so any hint is cleared.
                    HideStep();
                }
            }
            else
            {
                if (_PlayButton.activeInHierarchy)
                {
                    if (TutorialManager.TutorialPassed())
                    {
                        _PlayButton.SafeComponent<UguiBlinker>();
                    }
                    else
                    {
                        MenuTutorialStep.Instance.Show(_PlayButton, true, 0.01f, 0.05f, delegate
                        {
                            // The tutorial is marked finished before the play click runs.
                            MonoSingleton<TutorialManager>.instance.FinishTutorial();
                            _PlayButton.GetComponent<Button>().onClick.Invoke();
                        });
                    }
                }
            }
            lastCurrentWeapon = currentWeapon;
            yield return new WaitForSeconds(refreshRate); //refresh only once for refreshRate seconds (saving memmory and processor)
        }
    }

    private void HideStep()
    {
        MenuTutorialStep.Instance.HideAll();
    }

    //method marks finishing of the tooltipsManager
    private void FinishTooltiping()
    {
        if (!TutorialManager.TutorialPassed())
        {
            MonoSingleton<TutorialManager>.instance.FinishTutorial();
        }
        // Clearing the flag also ends the loop if the coroutine is still running.
        tooltipingActive = false;
        if (tooltipingCoroutine != null)
        {
            StopCoroutine(tooltipingCoroutine);
        }
        // Each completed run uses up one of the remaining tooltip runs, so hints no longer start
        // once the count reaches zero.
        UserPreferences.NumberOfTooltips--;
        MenuTutorialStep.Instance.HideAll();
    }
}
