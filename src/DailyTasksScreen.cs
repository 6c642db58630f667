/*
 * Drives the daily tasks screen. Refresh runs on every enable, on resume from pause, at the next
 * local midnight and after claims. It asks DailyTaskManager to update, then rewrites every task
 * card, the day indicators, the overall progress bar, the reward labels and the glow and claimed
 * animator flags. UpdateCard rebinds each card's go or claim button, so the handlers match the
 * task's current state. Claim handlers award the reward, spray coin or eagle particles from the
 * pressed button and refresh the screen. A shared buttonCooldown flag ignores repeated go-button
 * presses until the next Refresh clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Galnovia;

public class DailyTasksScreen : MonoBehaviour
{
	public AnimationClip animationClip;
	public UIButtonDelegate closeButton;
	public UIWidget fade;
	public CurrencyParticles coinParticles;
	public CurrencyParticles eagleParticles;
	public UIButtonDelegate claimAllDailyTasksRewardButton;
	public UIButtonDelegate claimWeeklyRewardButton;
	public UISprite tasksProgress;
	public Animator dailyCompletedReward;
	public Animator completedCard;
	public Animator weeklyReward;
	public UILabel dailyCompletedRewardLabel;
	public UILabel weeklyRewardLabel;
	/// <summary>
	/// View name passed to UIMap.Show when any card's go button is pressed.
	/// </summary>
	public string goToViewOnGoButtonClicked;

	private UIRoot uiRoot;
	private DailyTasksScreenCard[] cards;
	private DailyTasksScreenDayIndicator[] days;
	/// <summary>
	/// Set by the go and claim handlers to ignore further presses; every Refresh sets it back to
	/// false.
	/// </summary>
	private bool buttonCooldown;
	private readonly int glowAnimHash = Animator.StringToHash("Glow");
	private readonly int claimedAnimHash = Animator.StringToHash("Claimed");
	private readonly int waitAnimHash = Animator.StringToHash("Wait");
	
	/// <summary>
	/// Persisted flag that lets OnIntroFinish show the tutorial story popup once; it reads false
	/// until first set.
	/// </summary>
	private bool DailyTasksTutorialShowed
	{
		get
		{
			return PersistentData.GetBool("DailyTasksPopup.DailyTasksTutorialShowed", false, PersistentData.StartTrackMode.notEncrypted);
		}
		set
		{
			PersistentData.SetBool("DailyTasksPopup.DailyTasksTutorialShowed", value, false);
		}
	}


	/// <summary>
	/// Collects cards and day indicators from child objects in hierarchy order, so card i shows
	/// task i and indicator k shows day k. The claim-all and weekly buttons are bound once here,
	/// while per-card buttons are rebound on each Refresh.
	/// </summary>
	private void Awake()
	{
		cards = GetComponentsInChildren<DailyTasksScreenCard>();
		days = GetComponentsInChildren<DailyTasksScreenDayIndicator>();
		claimAllDailyTasksRewardButton.onClickHandler = OnClaimAllDailyTasksRewardButtonClicked;
		claimWeeklyRewardButton.onClickHandler = OnClaimWeeklyRewardButtonClicked;
	}

	public void OnEnable()
	{
		Refresh();
	}

	private void OnApplicationPause(bool isPaused)
	{
		if (!isPaused)
		{
			Refresh();
		}
	}

	/// <summary>
	/// Sleeps until the next local midnight, rounded up to a whole second, then refreshes so the
	/// new day's tasks appear. For example, at 23:59:58.3 it waits 2 seconds.
	/// </summary>
	private IEnumerator RefreshAtTheEndOfTheDay()
	{
		yield return new WaitForSeconds(Mathf.Ceil((float)(System.DateTime.Today.AddDays(1.0) - System.DateTime.Now).TotalSeconds));
		Refresh();
	}

	private void Refresh()
	{
		int num = 0;
		buttonCooldown = false;
		DailyTaskManager.Instance.Refresh();
		// Stopping every coroutine first keeps a single midnight timer pending, however often
		// Refresh runs.
		StopAllCoroutines();
		StartCoroutine(RefreshAtTheEndOfTheDay());
		// Cards and tasks are paired by index, up to the shorter of the two counts.
		for (int i = 0; i < DailyTaskManager.Instance.CurrentTasks.Count && i < cards.Length; i++)
		{
			UpdateCard(cards[i], DailyTaskManager.Instance.CurrentTasks[i]);
			if (DailyTaskManager.Instance.CurrentTasks[i].IsCompleted)
			{
				num++;
			}
		}
		// Each card without a task hides its parent object. For example, with 5 cards and 3 tasks,
		// cards 3 and 4 are hidden.
		for (int j = DailyTaskManager.Instance.CurrentTasks.Count; j < cards.Length; j++)
		{
			cards[j].transform.parent.gameObject.SetActive(false);
		}
		// The day at index DaysCompletedForWeeklyReward gets the active state. Earlier days get
		// the inactive state plus their completed panel, and later days get the completed state.
		// With a value of 2, days 0 and 1 are inactive, day 2 is active and the rest are
		// completed.
		for (int k = 0; k < days.Length; k++)
		{
			if (k == DailyTaskManager.DaysCompletedForWeeklyReward)
			{
				days[k].SetState(DailyTasksScreenDayIndicator.State.active);
				continue;
			}
			if (k < DailyTaskManager.DaysCompletedForWeeklyReward)
			{
				days[k].SetState(DailyTasksScreenDayIndicator.State.inactive);
				days[k].completedPanel.SetActive(true);
				continue;
			}
			days[k].SetState(DailyTasksScreenDayIndicator.State.completed);
		}
		// The manager reports a percentage, so 60 becomes a fill of 0.6.
		tasksProgress.fillAmount = DailyTaskManager.Instance.TasksCompletedPercent / 100f;
		dailyCompletedRewardLabel.text = DailyTaskManager.DayCompletedReward.amountLabel;
		weeklyRewardLabel.text = DailyTaskManager.WeekCompletedReward.amountLabel;
		completedCard.SetBool(waitAnimHash, false);
		// Claimed is re-derived from the stored task state, including after the claim-all handler
		// has already set it true.
		completedCard.SetBool(claimedAnimHash, DailyTaskManager.Instance.CompleteAllTasksDailyTask.IsClaimed);
		dailyCompletedReward.SetBool(glowAnimHash, DailyTaskManager.CanClaimAllTasksCompletedReward);
		weeklyReward.SetBool(glowAnimHash, DailyTaskManager.CanClaimWeeklyReward);
	}

	/// <summary>
	/// Binds one card to one task: the label, the progress fill, the state and the handler for
	/// whichever button that state shows, then the reward amounts and icons.
	/// </summary>
	private void UpdateCard(DailyTasksScreenCard card, DailyTask task)
	{
		int num = Mathf.RoundToInt(task.Progress * 100f);
		if (!task.IsCompleted && num >= 100)
		{
			num = 99;
		}
		card.taskName.text = task.Description;
		card.progressBar.fillAmount = task.Progress;
		if (!task.IsCompleted)
		{
			card.SetState(DailyTasksScreenCard.State.active);
			// Assigning with = drops any handlers left from earlier refreshes. The task's own
			// action then runs before the screen navigates.
			if (task.OnGoButtonClicked != null)
			{
				card.goButton.onClickHandler = task.OnGoButtonClicked;
				card.goButton.onClickHandler += OnGoButtonClicked;
			}
			else
			{
				card.goButton.onClickHandler = new UIButtonDelegate.UIDelegate(OnGoButtonClicked);
			}
		}
		else if (!task.IsClaimed)
		{
			card.SetState(DailyTasksScreenCard.State.completed);
			// On a press, the handlers run in this order: the task claims its reward, particles
			// spawn from the claim button, then OnClaimButtonClicked refreshes the screen. The
			// closure captures this card and this task.
			card.claimButton.onClickHandler = task.ClaimReward;
			card.claimButton.onClickHandler += delegate
			{
				SpawnParticles(card.claimButton.transform, task.Reward);
			};
			card.claimButton.onClickHandler += OnClaimButtonClicked;
		}
		else
		{
			card.SetState(DailyTasksScreenCard.State.claimed);
		}
		for (int i = 0; i < card.rewardAmountLabels.Length; i++)
		{
			card.rewardAmountLabels[i].text = task.Reward.amountLabel;
		}
		for (int j = 0; j < card.rewardIcons.Length; j++)
		{
			// Free aspect lets MakePixelPerfect size the icon to its sprite. Switching to
			// height-based aspect before setting the height to 35 rescales the width in
			// proportion.
			card.rewardIcons[j].spriteName = task.Reward.iconName;
			card.rewardIcons[j].keepAspectRatio = UIWidget.AspectRatioSource.Free;
			card.rewardIcons[j].MakePixelPerfect();
			card.rewardIcons[j].keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			card.rewardIcons[j].height = 35;
		}
	}

	/// <summary>
	/// Navigates once; later presses do nothing until a Refresh clears the cooldown.
	/// </summary>
	public void OnGoButtonClicked()
	{
		if (!buttonCooldown)
		{
			buttonCooldown = true;
			UIMap.Show(goToViewOnGoButtonClicked, null);
		}
	}

	public void OnClaimButtonClicked()
	{
		if (!buttonCooldown)
		{
			buttonCooldown = true;
			Refresh();
		}
	}

	/// <summary>
	/// The flag is saved before the popup is requested, so the tutorial story is requested at most
	/// once across sessions.
	/// </summary>
	private void OnIntroFinish()
	{
		if (!DailyTasksTutorialShowed)
		{
			DailyTasksTutorialShowed = true;
			PopupLoader.PopupDelegate<StoryPopup> getStoryPopupHandler = delegate(StoryPopup popup)
			{
				popup.Show("dailyTask", "dailyTasksStoryPopupDescription");
			};
			PopupLoader.Instance.GetPopup<StoryPopup>(getStoryPopupHandler);
		}
	}

	/// <summary>
	/// When the all-tasks reward is claimable, it plays the claimed animation, claims the reward,
	/// spawns particles and refreshes. Otherwise it opens a story popup describing the bonus.
	/// </summary>
	private void OnClaimAllDailyTasksRewardButtonClicked()
	{
		if (DailyTaskManager.CanClaimAllTasksCompletedReward)
		{
			completedCard.SetBool(claimedAnimHash, true);
			DailyTaskManager.ClaimAllTasksCompletedReward();
			SpawnParticles(claimAllDailyTasksRewardButton.transform, DailyTaskManager.DayCompletedReward);
			Refresh();
		}
		else
		{
			PopupLoader.PopupDelegate<StoryPopup> getStoryPopupHandler = delegate(StoryPopup popup)
			{
				popup.Show("dailyCompletionBonus", "dailyCompletionBonusDsc");
			};
			PopupLoader.Instance.GetPopup<StoryPopup>(getStoryPopupHandler);
		}
	}

	/// <summary>
	/// Follows the same pattern as the claim-all handler, for the weekly reward.
	/// </summary>
	private void OnClaimWeeklyRewardButtonClicked()
	{
		if (DailyTaskManager.CanClaimWeeklyReward)
		{
			DailyTaskManager.ClaimWeeklyReward();
			SpawnParticles(claimWeeklyRewardButton.transform, DailyTaskManager.WeekCompletedReward);
			Refresh();
		}
		else
		{
			PopupLoader.PopupDelegate<StoryPopup> getStoryPopupHandler = delegate(StoryPopup popup)
			{
				popup.Show("weeklyBonus", "weeklyBonusDsc");
			};
			PopupLoader.Instance.GetPopup<StoryPopup>(getStoryPopupHandler);
		}
	}

	/// <summary>
	/// Coin rewards spawn one particle per 10 coins and eagle rewards one per eagle, both capped at
	/// 35; other reward types spawn nothing. For example, 250 coins gives 25 particles and 1000
	/// coins gives 35.
	/// </summary>
	private void SpawnParticles(Transform position, TaskReward reward)
	{
		CoinDailyTaskReward coinDailyTaskReward = reward as CoinDailyTaskReward;
		EaglesDailyTaskReward eaglesDailyTaskReward = reward as EaglesDailyTaskReward;
		if (coinDailyTaskReward != null)
		{
			CurrencyParticles.SpawnCurrencyParticles(coinParticles.gameObject, Mathf.Min(coinDailyTaskReward.CoinsAmount / 10, 35), position);
		}
		else if (eaglesDailyTaskReward != null)
		{
			CurrencyParticles.SpawnCurrencyParticles(eagleParticles.gameObject, Mathf.Min(eaglesDailyTaskReward.EaglesAmount, 35), position);
		}
	}
}
