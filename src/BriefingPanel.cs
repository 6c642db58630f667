/*
 * Shows the briefing for one challenge mission and lets the player step through the mission list
 * held by missionSlot. Previous, Next and SetRandomMission each pick a mission from that list,
 * store it in the static ChallengeMissionSetSlot.CurrentMission and pass it to Show. Show does the
 * rendering: it sets the locked button's popup for the mission type, fills the star and energy
 * displays, activates either the locked or the start button, has missionSlot build the mission
 * view, and then decides which arrows are visible. Awake caches the locked button's delegate,
 * which Show depends on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;
using Object = UnityEngine.Object;

public class BriefingPanel : MonoBehaviour
{
    /// <summary>
    /// Source of the current mission and its list: the navigation methods read missionSlot.mission
    /// and missionsArray, and Show hands the chosen mission to it.
    /// </summary>
    public ChallengeMissionSlot missionSlot;

    public GameObject nextButton;

    public GameObject previousButton;

    /// <summary>
    /// After any Show that does not hide the panel, exactly one of missionLockedButton and
    /// missionStartButton is active.
    /// </summary>
    public GameObject missionLockedButton;

    public GameObject missionStartButton;

    public GameObject newLabel;

    public Texture fallBackScreenshot;

    public MissionStarDisplay stars;

    public MissionEnergyDisplay energy;

    /// <summary>
    /// These four constants are passed to the story popup as title and description when a locked
    /// boss or specOp mission's button is clicked.
    /// </summary>
    public const string BOSS_LOCKED_STORY_TITLE_KEY = "bossLockedStoryTitleKey";

    public const string BOSS_LOCKED_STORY_DESCRIPTION_KEY = "bossLockedStoryDescriptionKey";

    public const string SPECOPS_LOCKED_STORY_TITLE_KEY = "specopsLockedStoryTitleKey";

    public const string SPECOPS_LOCKED_STORY_DESCRIPTION_KEY = "specopsLockedStoryDesciptionKey";

    /// <summary>
    /// Cached in Awake. Show replaces its click handler on every call, so Awake must have run
    /// before the first Show.
    /// </summary>
    private UIButtonDelegate missionLockedButtonDelegate;

    public struct Event
    {
        /// <summary>
        /// Dispatched by Next when the player presses next on the last mission of the list and that
        /// mission is a boss.
        /// </summary>
        public const string STARS_FOR_LAST_MISSION_RECEIVED = "BriefingPanel.STARS_FOR_LAST_MISSION_RECEIVED";
    }

    private void Awake()
    {
        this.missionLockedButtonDelegate = this.missionLockedButton.GetComponent<UIButtonDelegate>();
    }

    private void Start()
    {
        // The arrows are optional. When they are assigned, their clicks route to Previous and
        // Next.
        if (this.previousButton != null)
        {
            this.previousButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
            {
                this.Previous();
            };
        }
        if (this.nextButton != null)
        {
            this.nextButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
            {
                this.Next();
            };
        }
    }

    public void HideNewLabel()
    {
        if (this.newLabel)
        {
            this.newLabel.GetComponent<Animator>().SetTrigger("Hide");
        }
    }

    public void ShowNewLabel()
    {
        if (this.newLabel)
        {
            this.newLabel.GetComponent<Animator>().SetTrigger("Start");
        }
    }

    public void AnimateDescription()
    {
        previousButton.GetComponent<TriggerAnimations>().Trigger();
    }

    public void Previous()
    {
        ChallengeMission challengeMission = null;
        // IndexOf gives -1 when the current mission is not in the list. In that case, as at index
        // 0, no earlier mission is chosen.
        int num = this.missionSlot.missionsArray.IndexOf(this.missionSlot.mission);
        if (num > 0)
        {
            challengeMission = this.missionSlot.missionsArray[num - 1];
        }
        // At index 0 this stores null and passes null to Show, which hides the whole panel rather
        // than leaving it on the first mission.
        ChallengeMissionSetSlot.CurrentMission = challengeMission;
        this.Show(challengeMission, this.missionSlot.set, this.missionSlot.missionsArray, false, false);
        this.HideNewLabel();
        previousButton.GetComponent<TriggerAnimations>().Trigger();
    }

    public void Next()
    {
        ChallengeMission challengeMission = null;
        // With index -1 the test below still passes, so Next falls back to element 0 of the list.
        int index = this.missionSlot.missionsArray.IndexOf(this.missionSlot.mission);
        if (index < this.missionSlot.missionsArray.Count - 1)
        {
            challengeMission = this.missionSlot.missionsArray[index + 1];
        }
        else if (this.missionSlot.mission.missionType == ChallengeMission.Type.boss)
        {
            // Pressing next on the last boss mission only announces the event. It does not change
            // the current mission or play the arrow animation.
            Evt.Dispatch(Event.STARS_FOR_LAST_MISSION_RECEIVED);
            return;
        }
        // On the last non-boss mission nothing is shown, but the arrow animation below still
        // plays.
        if (challengeMission != null)
        {
            ChallengeMissionSetSlot.CurrentMission = challengeMission;
            this.Show(challengeMission, this.missionSlot.set, this.missionSlot.missionsArray, false, false);
        }
        nextButton.GetComponent<TriggerAnimations>().Trigger();
    }

    public void SetRandomMission()
    {
        ChallengeMission mission = null;
        // Random.Range with integer bounds excludes the upper bound, so the pick is always a valid
        // index into a non-empty list.
        mission = this.missionSlot.missionsArray[UnityEngine.Random.Range(0, this.missionSlot.missionsArray.Count)];
        if (mission != null)
        {
            ChallengeMissionSetSlot.CurrentMission = mission;
            this.Show(mission, this.missionSlot.set, this.missionSlot.missionsArray, false, false);
        }
    }

    /// <summary>
    /// disableArrows hides both arrows. locked forces the locked button even for an unlocked
    /// mission. Both default to false for the navigation methods.
    /// </summary>
    public void Show(ChallengeMission mission, ChallengeMissionSet set, List<ChallengeMission> missionsArray, bool disableArrows = false, bool locked = false)
    {
        this.HideNewLabel();
        // A null mission hides the panel before any member of it is read.
        if (!mission)
        {
            this.gameObject.SetActive(false);
            return;
        }
        // The locked button is rewired on every call. Boss and specOp missions open a story popup,
        // and every other type gets an empty handler so no earlier mission's popup stays attached.
        if (mission.missionType == ChallengeMission.Type.boss)
        {
            this.missionLockedButtonDelegate.onClickHandler = (() =>
            {
                PopupLoader.PopupDelegate<StoryPopup> deleg = delegate (StoryPopup popup)
                {
                    popup.Show(BriefingPanel.BOSS_LOCKED_STORY_TITLE_KEY, BriefingPanel.BOSS_LOCKED_STORY_DESCRIPTION_KEY,
                        false, null, string.Empty, string.Empty, string.Empty);
                };
                PopupLoader.Instance.GetPopup(deleg, null);
            });
        }
        else if (mission.missionType == ChallengeMission.Type.specOp)
        {
            this.missionLockedButtonDelegate.onClickHandler = (() =>
            {
                PopupLoader.PopupDelegate<StoryPopup> deleg = delegate (StoryPopup popup)
                {
                    popup.Show(BriefingPanel.SPECOPS_LOCKED_STORY_TITLE_KEY,
                        BriefingPanel.SPECOPS_LOCKED_STORY_DESCRIPTION_KEY, false, null, string.Empty, string.Empty,
                        string.Empty);
                };
                PopupLoader.Instance.GetPopup(deleg, null);
            });
        }
        else
        {
            this.missionLockedButtonDelegate.onClickHandler = (() => { });
        }

        if (stars)
        {
            stars.gameObject.SetActive(true);
            stars.SetStars(mission);
        }

        if (energy)
        {
            energy.SetEnergy(mission);
        }

        // Survival and weapon trial missions never show the locked button through their own Locked
        // state; only the locked argument can force it for them.
        if ((mission.Locked && !mission.IsSurvivalOrWeaponTrial) || locked)
        {
            this.missionLockedButton.SetActive(true);
            this.missionStartButton.SetActive(false);
        }
        else
        {
            this.missionLockedButton.SetActive(false);
            this.missionStartButton.SetActive(true);
        }

        // The view is built before the panel is activated. The arrow logic that follows only
        // changes button visibility.
        missionSlot.CreateMissionView(mission, set, missionsArray);
        this.gameObject.SetActive(true);

        // A one-mission list never shows arrows, whatever the caller passed.
        if (missionsArray != null && missionsArray.Count == 1) { disableArrows = true; }

        // This branch runs only when both arrows exist. If either is missing, the arrows are
        // handled by the per-button logic below instead.
        if (disableArrows && previousButton != null && nextButton != null)
        {
            previousButton.SetActive(false);
            nextButton.SetActive(false);
            if (mission.IsSurvivalOrWeaponTrial)
            {
                // Renumbering a survival or weapon trial mission changes its PrefsUniqueKey, so
                // its stored stars and flags are read from the slot for the next unfinished run.
                // For example, with 4 finished runs it becomes index 5.
                mission.missionIndex = set.SurvivalMissionFinishedCount + 1;
            }
        }
        else
        {
            string strValue = "Mission";
            if (mission.missionType == ChallengeMission.Type.primary)
            {
                strValue = Localization.Get("missionPanelPrimary");
            }
            else if (mission.missionType == ChallengeMission.Type.specOp)
            {
                strValue = Localization.Get("missionPanelSpecOps");
            }
            else if (mission.missionType == ChallengeMission.Type.sniper)
            {
                strValue = Localization.Get("missionPanelSniper");
            }
            else
            {
                strValue = string.Empty;
            }

            // The position comes from missionSlot.mission rather than the mission argument.
            int index = missionsArray.IndexOf(missionSlot.mission);
            if (previousButton != null)
            {
                // Hidden on the first entry and always hidden for survival and weapon trial
                // missions.
                previousButton.SetActive(index != 0 && !mission.IsSurvivalOrWeaponTrial);
            }

            if (nextButton != null)
            {
                // The next arrow is hidden on the last entry. Otherwise it is shown unless the
                // mission is survival or a weapon trial.
                if (index == missionsArray.Count - 1)
                {
                    nextButton.SetActive(false);
                }
                else
                {
                    ChallengeMission nextMission = null;

                    if (index < missionsArray.Count - 1)
                    {
                        nextMission = missionsArray[index + 1];
                    }

                    nextButton.SetActive(!mission.IsSurvivalOrWeaponTrial);
                }
            }
        }
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
