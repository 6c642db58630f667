/*
 * Runs the star bonus box. Stars are counted into a persisted box of up to 20, and clicking the
 * box opens a reward popup once the box is full and the cooldown tracked by StarBonusTimeManager
 * has run out. In WithoutCounting mode the cooldown length is set to zero. Otherwise stars count
 * only after the cooldown ends, and opening the box restarts the timer. A separate persisted total
 * of gathered stars feeds achievements and analytics.
 */
using UnityEngine;
using Galnovia;

public class StarBonusManager : MonoBehaviour {

    public struct Events {
        public const string SET_ACTIVE = "StarBonusManager.SET_ACTIVE";
    }

    public const int starsRequiredToGetBonus = 20;
    [SerializeField] bool withoutTimer;

    public static bool isBoxOpen { get; set; }
    public static bool isTimeEnd { get { return StarBonusTimeManager.TimeUntilNextBonusUnclamped <= 0; }}

    public static bool WithoutCounting;
    public static int StarsGathered { 
        get { return PersistentData.GetInt(STARS_TO_ADD_KEY); }
        set {
            // Only increases update achievements, lifetime stars and the StarsCollected event. The
            // stored total changes only after the cooldown, capped by the room left in the box:
            // with 18 in the box, 5 stored and a new value of 10, the difference of 5 is capped to
            // 2, so 7 is stored.
            int difference = value - StarsGathered;
            if(difference > 0) {
                AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.stars20, difference);
                AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.stars100, difference);
                AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.stars500, difference);
                AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.stars20);
                AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.stars100);
                AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.stars500);

                UserPreferences.LifetimeStarsGathered += difference;

                Evt<int>.Dispatch("StarBonusManager.StarsCollected", difference);
            }

            if(isTimeEnd) {
                difference = Mathf.Min(difference, starsRequiredToGetBonus - starsInBox);
                PersistentData.SetInt(STARS_TO_ADD_KEY, StarsGathered + difference);
            }
        } 
    }
    public static int starsInBox;

    const string STARS_TO_ADD_KEY = "StarsGathered";
    const string _starsInBoxName = "starsInBox";

    public void Awake() {
        Evt<bool>.Register(StarBonusManager.Events.SET_ACTIVE, OnSetActive);
    }

    void OnSetActive(bool value) {
        gameObject.SetActive(value);
    }

    public void OnDestroy() {
        Evt<bool>.Unregister(StarBonusManager.Events.SET_ACTIVE, OnSetActive);
    }

    void Start() {
        WithoutCounting = withoutTimer;
        Initialize();
    }

    void Initialize() {
        starsInBox = PersistentData.GetInt(_starsInBoxName);

        // Without counting, the box is unlocked and the cooldown length is set to 0, so the
        // clamped cooldown reads 0.
        if(WithoutCounting) {
            UnlockBOX();
            UserPreferences.TimeToNextStarBonus = 0;
        }
    }

    void OnClick() {
        if(WithoutCounting) {
            if(IsBoxOpenDetected()) {
                OpenBox();
                SetOrResetStarsInBox();
                GlowStarBonus.isGlow = false;
            }
        }
        else {
            if(IsBoxOpenDetected()) {
                OpenBox();
                // Restarting the timer here carries any overdue time into the next cooldown, as
                // worked out in StarBonusTimeManager.ResetTimer.
                StarBonusTimeManager.ResetTimer();
                SetOrResetStarsInBox();
            }
            else {
                ClosedBox();
            }
        }
    }

    public static void AddStarInBox(int value = 1) {
        if(WithoutCounting) {
            // The count is capped at 20; for example, 19 plus 3 gives 22, which is stored as 20.
            starsInBox += value;
            if(starsInBox >= starsRequiredToGetBonus) {
                SetOrResetStarsInBox(starsRequiredToGetBonus);
            }
            PersistentData.SetInt(_starsInBoxName, starsInBox);
        }
        else {
            // In timer mode, stars added before the cooldown ends are dropped.
            if(HasStarBonusCooldownEnded()) {
                starsInBox += value;
                if(starsInBox >= starsRequiredToGetBonus) {
                    SetOrResetStarsInBox(starsRequiredToGetBonus);
                }
                PersistentData.SetInt(_starsInBoxName, starsInBox);
            }
        }
    }

    public static void SubstractStarInBox(int value = 1) {
        starsInBox -= value;
        // Negative counts are reset to 0.
        if(starsInBox < 0) {
            SetOrResetStarsInBox();
        }
        PersistentData.SetInt(_starsInBoxName, starsInBox);
    }

    public static void SetOrResetStarsInBox(int value = 0) {
        starsInBox = value;
        PersistentData.SetInt(_starsInBoxName, value);
    }

    public static bool IsBoxOpenDetected() {
        // Opening needs both an ended cooldown and exactly 20 stars; AddStarInBox's cap keeps the
        // count from passing 20.
        return isTimeEnd && starsInBox == starsRequiredToGetBonus;
    }

    public static bool HasStarBonusCooldownEnded() {
        return (StarBonusTimeManager.TimeUntilNextBonus) <= 0;
    }

    private void OpenBox() {
        Evt.Dispatch(NotificationMarkersController.GetNotificationDeavtivationEventName(NotificationType.StarBonus));

        PopupLoader.Instance.UnloadPopup<RewardsController>();
        // The popup is unloaded and then fetched again; LockBOX below runs without waiting for
        // this callback.
        PopupLoader.Instance.GetPopup<RewardsController>(reward => {
            reward.SetStarBonusRewards("starBonus", 9, 11);
            reward.Show(RewardsController.Type.basicBox);

            ClockStarBonus.Instance.UpdateStarCounter();
        });
        LockBOX();
    }

    public static void UnlockBOX() {
        ClockStarBonus.unlockBox = true;
    }

    private void LockBOX() {
        ClockStarBonus.unlockBox = false;
    }

    private void ClosedBox() {
        // While still cooling down, the popup shows checkBackLater with a live countdown read
        // through timerFunction; otherwise the StarBonus text is shown without a timer.
        if(StarBonusTimeManager.TimeUntilNextBonus > 0) {
            PopupLoader.Instance.GetPopup<BonusInfoMonit>(info => {
                info.Show(Localization.Get("checkBackLater", true), string.Empty);
                info.timerFunction = () => StarBonusTimeManager.TimeUntilNextBonus;
            });
        }
        else {
            PopupLoader.Instance.GetPopup<BonusInfoMonit>(info => {
                info.Show(Localization.Get("StarBonus", true), string.Empty);
                info.timerFunction = null;
            });
        }
    }
}
