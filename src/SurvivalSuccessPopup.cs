using UnityEngine;
using UnityHelpers;

public class SurvivalSuccessPopup : AbstractPopup
{
	#region Events
	public struct Events
	{
		public const string SUMMARY_POPUPS_DISPLAYED = "PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED";
	}
	#endregion
	
	public const string EVT_NEXT_BTN_APPEARED = "MissionResultNextBtnAppeared";
	private const float RANK_UP_DELAY = 0.5f;
    private const int MONEY_PER_HEADSHOT = 10;

	/// <summary>
	/// Stores the sound of the cash counter.
	/// </summary>
	public AudioClip cashSound;

	/// <summary>
	/// Label that displays mission complete status.
	/// </summary>
	public UILabel missionCompleteLabel;

	/// <summary>
	/// Button that accepts the mission success and closes the screen.
	/// </summary>
	[SerializeField]
	private UIButtonDelegate nextButton;

	/// <summary>
	/// TRUE once the update has been called and rewards are assigned.
	/// </summary>
	private bool initialized = false;
	
	private Animator anim;

	private void Awake()
	{
		nextButton.onClickHandler = Hide;

		anim = GetComponent<Animator>();
		// The localize component is removed first so it cannot overwrite the survival title set
		// next.
		Component.Destroy(missionCompleteLabel.GetComponent<UUIExtendedLocalize>());
		missionCompleteLabel.text = Localization.Get("survivalResult");
	}
	
	public void Show()
	{
		bool success = base.Show(false);
		if(!success) return;
		
		if(!initialized)
			SetRewards();
	}

	public override void Hide()
	{
		PopupLoader.Instance.UnloadPopup<SurvivalSuccessPopup>();
	}

	/// <summary>
	/// Animates the reward and bonus panels and finishes the summary.
	/// </summary>
	public void SetRewards()
	{
		initialized = true;
		AnimateTotalAndReward();
		AnimateBonus();
		CheckRankUpPopup();
	}

	/// <summary>
	/// Announces the next button, signals that the summary popups are displayed and updates the mission's final reward.
	/// </summary>
	public void CheckRankUpPopup()
	{
		
		// Runs right after the animations are queued, without waiting for them to finish.
		Evt.Dispatch(EVT_NEXT_BTN_APPEARED);
		
		OnPopupsDisplayed();
		
		UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.UpdateFinalReward();

	}
	/// <summary>
	/// Event for continuing to next popup in queue, if any are present.
	/// </summary>
	private void OnPopupsDisplayed()
	{
		Evt.Dispatch(Events.SUMMARY_POPUPS_DISPLAYED);
	}

	/// <summary>
	/// Animates the total and reward panel.
	/// </summary>
	/// <remarks>Plays the cash sound when the reward gets properly added to the total.</remarks>
	public void AnimateTotalAndReward()
	{
		float delay = 0.6f;
		float speed = 0.04f;
                
        int killMoney = 0;
        int headShotMoney = 0;
        if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists) {
            // Kill money is the per-kill rate times the kill count; with a rate of 20 and 15 kills
            // that is 300.
            killMoney = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.survivalRewardForKills * ScoreManager.Instance.KillCount;
            headShotMoney = SurvivalSuccessPopup.MONEY_PER_HEADSHOT * ScoreManager.Instance.headshotKillCount;
        } else {
            // Without ChallengeBalance, fixed values of 1000 and 500 are shown in place of real
            // rewards.
            DDebug.LogWarning("Challenge Balance does not exist, setting test values!");
            killMoney = 1000;
            headShotMoney = 500;
        }

        Evt<float, float, float, float>.Dispatch("MainReward", 0, killMoney, delay, speed);
        // The total starts later, at 0.96 s against 0.6 s, so it counts up after the main reward.
        Evt<float, float, float, float>.Dispatch("AllReward", 0, killMoney + headShotMoney, delay * 1.6f, speed);
						
		Delayed.Call(delay, delegate(){ NGUITools.PlaySound(cashSound); });
	}

	/// <summary>
	/// Animates the bonus panel.
	/// </summary>
	/// <remarks>Plays the cash sound when the bonus gets properly added to the total.</remarks>
	public void AnimateBonus()
	{
        int headShotMoney = 0;
        // Survival has 10 per headshot kill, so 7 headshots make 70.
        if(ScoreManager.Instance != null) {
            headShotMoney = SurvivalSuccessPopup.MONEY_PER_HEADSHOT * ScoreManager.Instance.headshotKillCount;
        } else {
            DDebug.LogWarning("Score manager does not exist, setting test values!");
            headShotMoney = 500;
        }

		float delay = 0.6f;
		float speed = 0.04f;
		Evt<float, float, float, float>.Dispatch("BonusReward", 0, headShotMoney, delay, speed);
		
		Delayed.Call(delay, delegate(){ NGUITools.PlaySound(cashSound); });
	}

    protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams != null && showParams.Length == 1)
            Show((bool)showParams[0]);
    }
}
