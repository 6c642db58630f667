/*
 * Shows one achievement, or a chain of achievement levels, as a card with title, description,
 * progress, reward and medals, and offers a claim button while a completed level's reward is
 * unclaimed. Show picks which key to display, and SetAchievement fills the widgets from
 * AchievementManager data. Claiming re-runs Show after a short delay, so the card moves on to the
 * next unclaimed level. When any of the three data lookups returns null, the card switches to a
 * hidden-achievement layout with placeholder text. hasMultipleLevels is set in Show and read in
 * SetAchievement, which is only called from Show.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityHelpers;

public class AchievementView : MonoBehaviour 
{
	/// <summary>
	/// Positions in achievementLevels read as the bronze, silver and gold levels when the list has
	/// more than two entries.
	/// </summary>
	private const int bronzeMedalIndex = 0;
	private const int silverMedalIndex = 1;
	private const int goldMedalIndex = 2;

	/// <summary>
	/// Ordered level keys for this card; the multi-level path reads indices 0 to 2 as bronze,
	/// silver and gold.
	/// </summary>
	public List<AchievementManager.AchievementKeys> achievementLevels;
	public GameObject singleMedalPanel;
	public GameObject multipleMedalPanel;
	public GameObject hiddenPanel;
	public GameObject bronzeMedal;
	public GameObject silverMedal;
	public GameObject goldMedal;
	public GameObject goldMedalSingle;
	public UILabel achievementName;
	public UILabel achievementDescription;
	public UISprite achievementProgressBar;
	public UILabel achievementLevel;
	public UILabel achievementProgressLabel;
	public UILabel achievementRewardAmount;
	public UISprite achievementRewardIcon;
	public UIButtonDelegate claimRewardButton;

	public CurrencyParticles coinParticles;
	public CurrencyParticles eagleParticles;

	public AlphaIntro alphaIntro;

	private bool hasMultipleLevels = false;
	private bool claimButtonPressed = false;	
	
	private void OnEnable()
	{
		// Keeps the fade-in object inactive until Show turns it on, which starts its fade through
		// AlphaIntro.OnEnable.
		alphaIntro.gameObject.SetActive(false);
	}

	public void Show()
	{
		// Only lists with three or more keys count as multi-level; a two-entry list takes the
		// single path and shows its first key only.
		hasMultipleLevels = achievementLevels.Count > 2;

		alphaIntro.gameObject.SetActive(true);

		if(hasMultipleLevels)
		{
			// Defaults to the last level, so the top level stays on show once every level has been
			// claimed.
			AchievementManager.AchievementKeys desiredKey = achievementLevels.Last();

			// Picks the first level whose reward is unclaimed; with bronze claimed and silver not,
			// silver is shown.
			for(int i = 0; i < achievementLevels.Count; i++)
			{
				bool claimed = AchievementManager.HasClaimedAchievementReward(achievementLevels[i]);

				if(!claimed)
				{
					desiredKey = achievementLevels[i];
					break;
				}
			}

			SetAchievement(desiredKey);
		}
		else
		{
			SetAchievement(achievementLevels.First());
		}
	}

	private void SetAchievement(AchievementManager.AchievementKeys achievementKey)
	{
		IAchievement achievementData = AchievementManager.GetAchievementData(achievementKey);
		IAchievementDescription description = AchievementManager.GetAchievementDescription(achievementKey);
		AchievementManager.Achievement achievement = AchievementManager.GetAchievement(achievementKey);

		if (achievementData != null && description != null && achievement != null)
		{
			achievementName.text = description.title;

			// The button starts hidden and is shown again only for a completed level whose reward
			// is unclaimed.
			claimRewardButton.gameObject.SetActive(false);

			achievementRewardAmount.text = achievement.reward.amountLabel;
			achievementRewardIcon.spriteName = achievement.reward.iconName;

			// Free aspect lets MakePixelPerfect size the icon to its sprite; height-based aspect
			// then scales it to 28 pixels high while keeping the sprite's proportions.
			achievementRewardIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			achievementRewardIcon.MakePixelPerfect();
			achievementRewardIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			achievementRewardIcon.height = 28;

			// Turns the percentage into steps: 40% of 25 steps gives (int)(0.4 * 25) = 10, shown
			// as "10 / 25". The cast truncates, so partial steps round down.
			achievementProgressLabel.text = (int)(achievementData.percentCompleted / 100.0 * achievement.stepsRequired) + " / " + achievement.stepsRequired;
			achievementProgressBar.fillAmount = (float)achievementData.percentCompleted / 100.0f;

			if (achievementData.completed)
			{
				achievementDescription.text = description.achievedDescription;

				if (!AchievementManager.HasClaimedAchievementReward(achievementKey))
				{
					claimRewardButton.gameObject.SetActive(true);
					// The handler is replaced on each SetAchievement call, so a click claims only
					// the key that is shown at that moment.
					claimRewardButton.onClickHandler = delegate {
						AchievementManager.ClaimAchievementReward(achievementKey);

						Evt.Dispatch(NotificationMarkersController.GetNotificationDeavtivationEventName(NotificationType.ProfileMenuButton));

						// The 0.2 second delay is tied to this gameObject; the re-run of Show
						// moves the card to the next unclaimed level.
						Delayed.Call(0.2f, () =>
						{
							Show();
						}, gameObject);

						// Each cast gives null for the other reward type, so only the matching
						// particle effect spawns.
						EaglesAchievementTaskReward eaglesReward = achievement.reward as EaglesAchievementTaskReward;

						if (eaglesReward != null)
						{
							CurrencyParticles.SpawnCurrencyParticles(eagleParticles.gameObject, eaglesReward.EaglesAmount, claimRewardButton.transform);					
						}

						CoinAchievementTaskReward coinsReward = achievement.reward as CoinAchievementTaskReward;

						if (coinsReward != null)
						{
							// The count passed is a tenth of the coins by integer division: 95
							// coins gives 9, and fewer than 10 gives 0.
							CurrencyParticles.SpawnCurrencyParticles(coinParticles.gameObject, (coinsReward.CoinsAmount/10), claimRewardButton.transform);
						}
					};
				}
			}
			else
			{
				achievementDescription.text = description.unachievedDescription;
			}
			
			if(hasMultipleLevels)
			{
				// Medals always come from the first three keys, whichever level the card is
				// showing.
				IAchievement bronzeAchievementData = AchievementManager.GetAchievementData(achievementLevels[bronzeMedalIndex]);
				IAchievement silverAchievementData = AchievementManager.GetAchievementData(achievementLevels[silverMedalIndex]);
				IAchievement goldAchievementData = AchievementManager.GetAchievementData(achievementLevels[goldMedalIndex]);
				
				singleMedalPanel.SetActive(false);
				multipleMedalPanel.SetActive(true);
				hiddenPanel.SetActive(false);
				
				// If any of the three lookups is null, every medal is hidden instead of showing a
				// partial set.
				if(bronzeAchievementData != null && silverAchievementData != null && goldAchievementData != null)
				{
					bronzeMedal.SetActive(bronzeAchievementData.completed);
					silverMedal.SetActive(silverAchievementData.completed);
					goldMedal.SetActive(goldAchievementData.completed);
				}
				else
				{
					bronzeMedal.SetActive(false);
					silverMedal.SetActive(false);
					goldMedal.SetActive(false);
				}

				achievementLevel.text = Localization.Get("level", true);
				// The number is 3 if gold is complete, else 2 if silver is complete, else 1; with
				// bronze and silver done the label ends in " 2".
				achievementLevel.text += (goldAchievementData != null && goldAchievementData.completed) ? " 3" : ((silverAchievementData != null && silverAchievementData.completed) ? " 2" : " 1");
			}
			else
			{
				singleMedalPanel.SetActive(true);
				multipleMedalPanel.SetActive(false);
				hiddenPanel.SetActive(false);
				
				// In the single layout, the one medal only marks whether this achievement is
				// complete.
				goldMedalSingle.gameObject.SetActive(achievementData.completed);

				achievementLevel.text = Localization.Get("level", true) + " 1";
			}
		}
		else
		{
			// Reached when the data, description or achievement lookup is null; the card shows the
			// secret placeholder instead.
			singleMedalPanel.SetActive(false);
			multipleMedalPanel.SetActive(false);
			hiddenPanel.SetActive(true);

			achievementName.text = Localization.Get("secretAchievement", true);
			achievementDescription.text = Localization.Get("secretAchievementDsc", true);
			achievementProgressBar.fillAmount = 0f;
			achievementLevel.text = Localization.Get("level", true) + " 1";
			achievementProgressLabel.text = "?/?";
			achievementRewardAmount.text = "?";
			achievementRewardIcon.gameObject.SetActive(false);
			claimRewardButton.gameObject.SetActive(false);
		}
	}
}
