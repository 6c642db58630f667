/*
 * Shows a shooting range mission's result and lets the player buy more tries. Awake wires the
 * buttons and fills the tries panel. The first successful Show runs Initialize once, which credits
 * the score as soft currency and fills the photo frame and leaderboard using points or time
 * formatting. Evt_AnimateTargetHoles hands the score labels to TargetHolesAnimation, and
 * BuyMoreTries spends hard currency to refill the selected mode's tries.
 */
using System;
using UnityEngine;

public class ShootingRangeSuccessPopup : AbstractPopup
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
	[SerializeField] private AudioClip cashSound;
	
	/// <summary>
	/// Label that displays mission complete status.
	/// </summary>
	[SerializeField] private UILabel missionCompleteLabel;
    
    [SerializeField] private ShootingRangeLeaderboardView leaderboard;
	
	/// <summary>
	/// Button that accepts the mission success and closes the screen.
	/// </summary>
	[SerializeField] private UIButtonDelegate nextButton;

	[SerializeField]
	private TargetHolesAnimation targetHoleAnimation;
	
	[SerializeField]
	private UILabel triesLabel;
	
	[SerializeField]
	private UILabel moreTriesPriceLabel;
	
	[SerializeField]
	private UIButtonDelegate buyMoreTriesButton;
	
	[SerializeField]
    private AlphaIntro triesAmountPanelEnabler;
	
	[SerializeField]
	private UILabel photoScore;
	
	[SerializeField]
	private UILabel photoName;
	
	[SerializeField]
	private UILabel topPlace;
	
	[SerializeField]
	private UILabel photoScoreName;
	[SerializeField]
	private UILabel mainScore;
	[SerializeField]
	private UILabel mainScoreName;
	[SerializeField]
    private UILabel rewardLabel;
	
	/// <summary>
	/// TRUE once the result has been initialized and the reward assigned.
	/// </summary>
	private bool initialized = false;
	
	private Animator anim;

	private void Awake()
	{
		nextButton.onClickHandler = Hide;

		anim = GetComponent<Animator>();
		
		missionCompleteLabel.text = "Shooting Range Result";
		
		RefreshTriesPanel();
		
		buyMoreTriesButton.onClickHandler = OnBuyMoreTriesButtonButtonClicked;
		
		// Both labels start at 0 before any animation writes them.
		mainScore.text = "0";
		rewardLabel.text = "0";
	}
	
	public void Show()
	{
		bool success = base.Show(false);
		// When the base Show fails, nothing is initialized, so a later Show can still run
		// Initialize.
		if(!success) return;
		
		if(!initialized)
			Initialize();
	}

	public override void Hide()
	{
		PopupLoader.Instance.UnloadPopup<ShootingRangeSuccessPopup>();
	}

	/// <summary>
	/// Adds the score to the soft currency and fills the result labels according to the mission's score formatting.
	/// </summary>
	public void Initialize()
	{
		initialized = true;
        leaderboard.ResetView(PlayShootingRangeScreen.SelectedMission.ScoreFormatting);
        
        // The score is cast to int before being added. With no active score instance, nothing is
        // credited.
        if (ShootingRangeScore.ActiveInstance != null)
        {
	        int score = (int)ShootingRangeScore.ActiveInstance.Score;
            UserPreferences.SoftCurrency += score;
        }
		// additional stats for the photo frame
		string label;
		if (PlayShootingRangeScreen.SelectedMission.ScoreFormatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points)
		{
			photoScore.text = ShootingRangeScore.ActiveInstance.Score.ToString();
			label = Localization.Get("score");
		}
		else
		{
            // Time-formatted missions show the timer value multiplied by 1000 and truncated, so
            // 12.3456 becomes 12345. mainScore starts from a formatted 0.
            photoScore.text = ShootingRangeLeaderboardScoreView.FormatTimeScore((int)(MissionTimer.ActiveInstance.Time*1000));
			
			mainScore.text = ShootingRangeLeaderboardScoreView.FormatTimeScore(0);
			mainScoreName.text = Localization.Get("time");
			
			label = Localization.Get("time");
		}
		
		// One label name goes to both the photo frame and the main score. In the time branch this
		// rewrites mainScoreName with the same text.
		photoScoreName.text = mainScoreName.text = label;
		photoName.text = FirebaseManager.Instance.Username;
		topPlace.text = "#" + ShootingRangeLeaderboardView.LastLocalUserPlace;
	}
	
	private void RefreshTriesPanel()
	{
		moreTriesPriceLabel.text = UserPreferences.ShootingRangeMoreTriesPrice.ToString();
		int count = 0;
		// Tries are counted separately for the daily challenge and for any other mode, and the
		// label reads "left / max". The panel enabler is hidden while tries remain and shown at
		// zero, and the final check settles this from count.
		if(PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.dailyChallenge)
		{
			triesLabel.text = UserPreferences.ShootingRangeTriesLeftDaily + " / " + UserPreferences.ShootingRangeMaxTries;
			count = UserPreferences.ShootingRangeTriesLeftDaily;
			
			if(UserPreferences.ShootingRangeTriesLeftDaily > 0)
			    triesAmountPanelEnabler.Hide();
		    else
				triesAmountPanelEnabler.gameObject.SetActive(true);
		}
		else
		{
		    if(UserPreferences.ShootingRangeTriesLeftWeekly > 0)
			    triesAmountPanelEnabler.Hide();
		    else
			    triesAmountPanelEnabler.gameObject.SetActive(true);
			
		    triesLabel.text = UserPreferences.ShootingRangeTriesLeftWeekly +  " / " + UserPreferences.ShootingRangeMaxTries;
		    count = UserPreferences.ShootingRangeTriesLeftWeekly;
		}
		
		if(count > 0)
			triesAmountPanelEnabler.Hide();
		else
			triesAmountPanelEnabler.gameObject.SetActive(true);
	}
	
	private void OnBuyMoreTriesButtonButtonClicked()
	{
		// Tries the purchase directly first. Only if hard currency is short does it open a
		// PurchasePopup for the price, whose callback retries BuyMoreTries.
		bool success = BuyMoreTries();
		if(!success)
		{
			PopupLoader.PopupDelegate<PurchasePopup> purchaseDelegate = delegate(PurchasePopup popup)
			{
				popup.Show(UserPreferences.ShootingRangeMoreTriesPrice, false, "BUY_MORE_SHOOTING_RANGE_TRIES", ()=>{
					BuyMoreTries();
				});
			};
			
			PopupLoader.Instance.GetPopup<PurchasePopup>(purchaseDelegate, null);
		}
	}
	
	private bool BuyMoreTries()
	{
		// Refills the selected mode's tries to the maximum rather than adding to them. For
		// example, a price of 5 and hard currency of 7 leave 2. With too little currency nothing
		// changes and false is returned.
		if(UserPreferences.HardCurrency >= UserPreferences.ShootingRangeMoreTriesPrice)
		{
			UserPreferences.HardCurrency -= UserPreferences.ShootingRangeMoreTriesPrice;
			if(PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.dailyChallenge)
			    UserPreferences.ShootingRangeTriesLeftDaily = UserPreferences.ShootingRangeMaxTries;
			else
				UserPreferences.ShootingRangeTriesLeftWeekly = UserPreferences.ShootingRangeMaxTries;
			RefreshTriesPanel();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Event for continuing to next popup in queue, if any are present.
	/// </summary>
	private void OnPopupsDisplayed()
	{
		Evt.Dispatch(Events.SUMMARY_POPUPS_DISPLAYED);
	}

    public void Evt_AnimateReward()
    {
	}

    public void Evt_AnimateScore()
    {

    }
	
	public void Evt_AnimateTargetHoles()
	{
		// In points mode both values passed are the score. In time mode the first value is the
		// timer times 1000 and the second is the score.
		if(PlayShootingRangeScreen.SelectedMission.ScoreFormatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points)
			targetHoleAnimation.AnimateTarget(mainScore, rewardLabel, (int)ShootingRangeScore.ActiveInstance.Score, (int)ShootingRangeScore.ActiveInstance.Score, PlayShootingRangeScreen.SelectedMission.ScoreFormatting);
		else
		    targetHoleAnimation.AnimateTarget(mainScore, rewardLabel, (int)(MissionTimer.ActiveInstance.Time * 1000), (int)ShootingRangeScore.ActiveInstance.Score, PlayShootingRangeScreen.SelectedMission.ScoreFormatting);
	}

    protected override void ShowDequeuedPopup(object[] showParams)
    {
        // Only a single parameter is used, and it must be a boxed bool or the cast throws. Any
        // other parameter count shows nothing.
        if (showParams != null && showParams.Length == 1)
            Show((bool)showParams[0]);
    }
}
