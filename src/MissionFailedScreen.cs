/*
 * Shows the name of the failed mission, pays a consolation reward in soft currency, and then
 * drives the coin, percent and fill counters on the result screen. Start builds the label from the
 * mission set's localized name and the mission's own name. MissionFailedAnimStarted computes the
 * reward and the completion percent and stores them in fields. MissionFailedAnimFinish reads those
 * fields to start the counters, so the start callback must run before the finish callback.
 */
using UnityEngine;

public class MissionFailedScreen : MonoBehaviour
{

    [SerializeField]
    GameObject _quitBtn;
    [SerializeField]
    GameObject _upgradeBtn;
    [SerializeField]
    GameObject _retryBtn;

    public UILabel missionNameLabel;

    private int reward;
    private int completion;

    void Start()
    {
        ChallengeMission currentMission = ChallengeBalance.instance.currentMission;
        missionNameLabel.text = Localization.Get(currentMission.missionSet.missionNameLocalizationKey) + " / " + currentMission.LocalizedName.ToUpper();
    }

    public void MissionFailedAnimStarted()
    {
        // Puts time back to normal speed so that anything scaled by time during the failure
        // animation runs at full rate.
        Time.timeScale = 1;
        // The reward is kills times the mission set's per-kill reward, plus headshot kills times
        // the daily-challenge headshot bonus; for example, 10 kills × 5 + 3 headshots × 2 gives
        // 56.
        reward = ScoreManager.Instance.KillCount * ChallengeBalance.instance.currentMission.missionSet.rewardForKillsInMissions +
                 DailyChallengeController.headshotBonus*ScoreManager.Instance.headshotKillCount;
        // The completion is capped at 99, so the screen of a failed mission never reports 100.
        completion = Mathf.Min(ScoreManager.Instance.LevelCompletion(), 99);

        UserPreferences.SoftCurrency += reward;
        Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "missionFailedBonus", reward, 0);
    }

    public void MissionFailedAnimFinish()
    {
        Evt.Dispatch(Events.MISSION_FINISHED_ANIM_END);

        _quitBtn.GetComponent<BoxCollider>().enabled = true;
        _upgradeBtn.GetComponent<BoxCollider>().enabled = true;
        _retryBtn.GetComponent<BoxCollider>().enabled = true;

        Evt<float, float, float, float>.Dispatch("MissionFailed.CountCoins", 0, reward, 1, 0.02f);
        Evt<float, float, float, float>.Dispatch("MissionFailed.CountProcent", 0, completion, 1, 0.02f);
        // The fill takes a 0–1 fraction, so a completion of 45 becomes 0.45.
        Evt<float, float, float>.Dispatch("MissionFailed.Fill", 0, completion / 100f, 1);
    }
    public struct Events {
        public const string MISSION_FINISHED_ANIM_END = "MissionFailedScreen.MISSION_FINISHED_ANIM_END";
    }
}
