/*
 * Builds a lifetime statistics screen from three serialized template views: one detailed view and
 * two columns of simple views. Awake fills each template with its own stat, then clones it for
 * every further stat. Each clone sits a fixed step from its template, set by a per-column counter,
 * so the order of the Create calls decides the on-screen order. Values come from UserPreferences,
 * ScoreManager, EquipmentManager and the mission sets in PersistentAssets. OnEnable re-reads a
 * subset of them each time the panel is shown.
 */
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class PlayerStatsView : MonoBehaviour
{
    /// <summary>
    /// Template for the wide views; it shows game completion itself and is cloned for the other
    /// three detailed stats.
    /// </summary>
    [SerializeField]
    private DetailedStatView detailedStatView;
    /// <summary>
    /// Left-column template; it shows coins gathered and is cloned downward for the currency and
    /// item-use counters.
    /// </summary>
    [SerializeField]
    private StatView simpleStatViewLeft;
    /// <summary>
    /// Right-column template; it shows total missions completed and is cloned downward for the
    /// mission-type and mode counters.
    /// </summary>
    [SerializeField]
    private StatView simpleStatViewRight;

    /// <summary>
    /// Icons handed to the detailed views; the completion icon goes to the template, the other
    /// three to its clones.
    /// </summary>
    [SerializeField]
    private Texture completionIcon;
    [SerializeField]
    private Texture accuracyIcon;
    [SerializeField]
    private Texture killsIcon;
    [SerializeField]
    private Texture weaponsIcon;

    /// <summary>
    /// Clones made in Awake; the references are kept so that OnEnable can refresh some of them.
    /// </summary>
    private DetailedStatView accuracy;
    private DetailedStatView headshotsByKills;
    private DetailedStatView weaponsBought;

    private StatView hostagesRescued;
    private StatView primaryFinished;
    private StatView specFinished;
    private StatView sniperFinished;
    private StatView bossFinished;
    private StatView survivalsPlayed;
    private StatView weaponTrialPlayed;
    private StatView eaglesGathered;
    private StatView energyUsed;
    private StatView starsGathered;
    private StatView grenadesUsed;
    private StatView adrenalinesUsed;
    private StatView medkitsUsed;
    private StatView boxesOpened;

    /// <summary>
    /// Vertical step between simple views and horizontal step between detailed views, in local
    /// units of the shared parent.
    /// </summary>
    private float spaceBetweenStatViews = 37f;
    private float spaceBetweenDetailedViews = 290f;

    /// <summary>
    /// Next slot for each column. They start at 1 because slot 0 is the template itself, and each
    /// Create call uses the current value and then increments it.
    /// </summary>
    private int leftIndex = 1;
    private int rightIndex = 1;
    private int detailedIndex = 1;

    void Awake()
    {
        // Completion is passed with 1f as its maximum. The template is filled before any cloning,
        // and each clone later gets its own Initialize call.
        detailedStatView.InitializeDetailedView(Localization.Get("statGameCompletion", true), ScoreManager.Instance.GetGameCompletion(), 1f, completionIcon, true);

        // Each clone is created and then initialized; with detailedIndex starting at 1, accuracy
        // lands 290 units right of the template, headshots at 580 and weapons at 870.
        this.accuracy = this.CreateDetailedStatView();
        // Accuracy takes hits and misses as two separate values rather than a value and a maximum.
        this.accuracy.InitializeDetailedViewWithTwoValues(Localization.Get("statisticsAccuracy", true), UserPreferences.LifetimeHits, UserPreferences.LifetimeMisses, this.accuracyIcon, true);

        this.headshotsByKills = this.CreateDetailedStatView();
        this.headshotsByKills.InitializeDetailedView(Localization.Get("statHeadshotsByKills", true), UserPreferences.LifetimeHeadshots, UserPreferences.LifetimeKills, this.killsIcon, false);

        this.weaponsBought = this.CreateDetailedStatView();
        // Weapons owned is shown as the bought count over all available weapons, for example 4 of
        // 20.
        this.weaponsBought.InitializeDetailedView(Localization.Get("statWeaponsOwned", true), EquipmentManager.Instance.GetBoughtWeapons().Count, EquipmentManager.Instance.GetAllAvailableWeapons().Count, this.weaponsIcon, false);

        this.simpleStatViewLeft.InitializeStatView(Localization.Get("statCoinsGathered", true) + ": ", UserPreferences.LifetimeSoftCurrency);

        // Left-column clones: eagles sit 37 units below coins, energy 74 below, and so on down to
        // boxes opened at 259, the seventh slot.
        this.eaglesGathered = CreateSimpleStatViewLeft();
        this.eaglesGathered.InitializeStatView(Localization.Get("statEaglesGathered", true) + ": ", UserPreferences.LifetimeHardCurrency);

        this.energyUsed = CreateSimpleStatViewLeft();
        this.energyUsed.InitializeStatView(Localization.Get("statEnergyUsed", true) + ": ", UserPreferences.LifetimeEnergyUsed);

        this.starsGathered = CreateSimpleStatViewLeft();
        this.starsGathered.InitializeStatView(Localization.Get("statStarsGathered", true) + ": ", UserPreferences.LifetimeStarsGathered);

        this.grenadesUsed = CreateSimpleStatViewLeft();
        this.grenadesUsed.InitializeStatView(Localization.Get("statGrenadesUsed", true) + ": ", UserPreferences.LifeTimeGrenade);

        this.adrenalinesUsed = CreateSimpleStatViewLeft();
        this.adrenalinesUsed.InitializeStatView(Localization.Get("statadrenalinesused", true) + ": ", UserPreferences.LifeTimeAdrenaline); 

        this.medkitsUsed = CreateSimpleStatViewLeft();
        this.medkitsUsed.InitializeStatView(Localization.Get("statMedkitsUsed", true) + ": ", UserPreferences.LifeTimeMedkits); 

        this.boxesOpened = CreateSimpleStatViewLeft();
        this.boxesOpened.InitializeStatView(Localization.Get("statBoxesOpened", true) + ": ", UserPreferences.LifeTimeBoxesOpened);

        // Each mission total sums the per-set count over every mission set across all worlds; an
        // empty set list gives 0.
        this.simpleStatViewRight.InitializeStatView(Localization.Get("statMissionsCompleted", true) + ": ",
            MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedMissionsCount()));

        // Right-column clones use the same 37-unit step below the missions template, in the order
        // of these calls.
        this.primaryFinished = CreateSimpleStatViewRight();
        this.primaryFinished.InitializeStatView(Localization.Get("statPrimaryCompleted", true) + ": ",
            MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedPrimaryCount()));

        this.specFinished = CreateSimpleStatViewRight();
        this.specFinished.InitializeStatView(Localization.Get("statSpecCompleted", true) + ": ",
            MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedSpecCount()));

        this.sniperFinished = CreateSimpleStatViewRight();
        this.sniperFinished.InitializeStatView(Localization.Get("statSniperCompleted", true) + ": ", MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedSniperCount()));

        this.bossFinished = CreateSimpleStatViewRight();
        this.bossFinished.InitializeStatView(Localization.Get("statBossCompleted", true) + ": ", MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedBossCount()));

        // Survivals, weapon trials and hostages come from stored lifetime counters rather than
        // from mission sets.
        this.survivalsPlayed = CreateSimpleStatViewRight();
        this.survivalsPlayed.InitializeStatView(Localization.Get("statSurvivalsPlayed", true) + ": ", UserPreferences.LifeTimeSurvivals);

        this.weaponTrialPlayed = CreateSimpleStatViewRight();
        this.weaponTrialPlayed.InitializeStatView(Localization.Get("statWeaponTrialsPlayed", true) + ": ", UserPreferences.LifeTimeWeaponTrials);

        this.hostagesRescued = CreateSimpleStatViewRight();
        this.hostagesRescued.InitializeStatView(Localization.Get("statHostagesRescued", true) + ": ", UserPreferences.LifetimeHostagesRescued);
    }

    /// <summary>
    /// Refreshes values that can change while the panel is hidden. On first activation Unity runs
    /// this after Awake, so the clone fields are already set. Only completion, weapons owned,
    /// missions completed, coins, eagles and energy are re-read here; the other views keep their
    /// Awake values.
    /// </summary>
    void OnEnable()
    {
        this.detailedStatView.UpdateStatView(ScoreManager.Instance.GetGameCompletion(), 1f);

        this.weaponsBought.UpdateStatView(EquipmentManager.Instance.GetBoughtWeapons().Count,
            EquipmentManager.Instance.GetAllAvailableWeapons().Count);

        this.simpleStatViewRight.UpdateView(MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets.Sum(x => x.GetFinishedMissionsCount()));

        this.simpleStatViewLeft.UpdateView(UserPreferences.LifetimeSoftCurrency);

        this.eaglesGathered.UpdateView(UserPreferences.LifetimeHardCurrency);

        this.energyUsed.UpdateView(UserPreferences.LifetimeEnergyUsed);
    }

    /// <summary>
    /// Clones the detailed template under the same parent, offset to the right by
    /// spaceBetweenDetailedViews times the current index, then advances the index. Scale is set
    /// back to one because reparenting through transform.parent keeps world-space scale, not local
    /// scale.
    /// </summary>
    private DetailedStatView CreateDetailedStatView()
    {
        Vector3 position = detailedStatView.transform.localPosition + Vector3.right*spaceBetweenDetailedViews*this.detailedIndex;
        this.detailedIndex++;

        GameObject clone = Instantiate(detailedStatView.gameObject);
        clone.transform.parent = this.detailedStatView.transform.parent;
        clone.transform.localPosition = position;
        clone.transform.localScale = Vector3.one;
        return clone.GetComponent<DetailedStatView>();
    }

    /// <summary>
    /// Same steps as the detailed version, but the clone is offset downward from the left
    /// template's position by spaceBetweenStatViews times leftIndex.
    /// </summary>
    private StatView CreateSimpleStatViewLeft()
    {
        Vector3 position = simpleStatViewLeft.transform.localPosition + Vector3.down*spaceBetweenStatViews*this.leftIndex;
        this.leftIndex++;

        GameObject clone = Instantiate(simpleStatViewLeft.gameObject);
        clone.transform.parent = this.simpleStatViewRight.transform.parent;
        clone.transform.localPosition = position;
        clone.transform.localScale = Vector3.one;
        return clone.GetComponent<StatView>();
    }

    /// <summary>
    /// Right-column counterpart, offset downward from the right template by the current rightIndex
    /// step.
    /// </summary>
    private StatView CreateSimpleStatViewRight()
    {
        Vector3 position = simpleStatViewRight.transform.localPosition + Vector3.down*spaceBetweenStatViews * this.rightIndex;
        this.rightIndex++;
    
        GameObject clone = Instantiate(simpleStatViewRight.gameObject);
        clone.transform.parent = this.simpleStatViewRight.transform.parent;
        clone.transform.localPosition = position;
        clone.transform.localScale = Vector3.one;
        return clone.GetComponent<StatView>();
    }
}
