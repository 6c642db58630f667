/*
 * Drives the reward-box popup. The Set...Rewards methods roll or pick rewards and pass them to
 * SetRewards, which grants them at once and keeps them in BoxRewards for display. Show picks the
 * intro animation for a popup type. The reward button's handler then runs ShowRewards, which steps
 * through BoxRewards in time with Animator states. The collect button's handler removes rewards
 * one at a time; once the list is empty it either runs the next action in the static
 * RewardsSchedule or closes the popup. Button handlers are swapped for empty ones as the popup
 * advances, so a repeated tap does nothing until a handler is rearmed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using UnityEngine;
using Object = UnityEngine.Object;

public class RewardsController : AbstractSingletonPopup<RewardsController>
{
	/// <summary>
	/// Static queue of deferred popup setups. StartSchedule invokes and removes the head, and
	/// OnDestroy clears it, since a static list outlives this instance.
	/// </summary>
	public static List<Action> RewardsSchedule = new List<Action>();

	public UIButtonDelegate RewardsButton;
	public UIButtonDelegate CollectButton;

	public UITexture RankIcon;

	public UILabelExt RankUpMessage;
	public UILabelExt RankUpDescription;

	public GameObject RewardPrefab;
	public UILabelExt RewardLabel;

	public GameObject EaglesRewardPrefab;
	public GameObject EnergyRewardPrefab;
	public GameObject MedkitRewardPrefab;
	public GameObject GrenadeRewardPrefab;
	public GameObject AdrenalineRewardPrefab;
	public GameObject CoinRewardPrefab;
	public GameObject GunRewardPrefab;

	public AudioClip boxOpenSound;
	public AudioClip boxOpenedSound;
	public AudioClip RankUpSound;
	public AudioClip boxFlyInSound;
	public AudioClip anotherOpenedSound;

	public Texture[] crateTextures;
	public Renderer crateRenderer;
	public UILabelExt collectButtonText;

	/// <summary>
	/// Rewards of the box being shown, in display order; index 0 is the one on screen. SetRewards
	/// replaces the list, and ShowRewards and the collect handler consume it from the front.
	/// </summary>
	private List<BoxReward> BoxRewards = new List<BoxReward>();

	private Animator animator;
	private AudioSource audioSource;
	private string view = string.Empty;
	/// <summary>
	/// Handle to the running ShowRewards, kept so CleanupAfterShow can stop it before a new run
	/// starts.
	/// </summary>
	private Coroutine showRewardsCoroutine;

	/// <summary>
	/// Reward models instantiated by ShowRewards; CleanupAfterShow destroys them when the next box
	/// opens.
	/// </summary>
	private List<GameObject> spawnedPrefabs = new List<GameObject>();

	/// <summary>
	/// Set by SkipDelay 0.7 seconds after Show. OnClick checks it, so a tap before then cannot fire
	/// the Skip trigger.
	/// </summary>
	private bool skipDelayDone;

	/// <summary>
	/// Counts box-opened sounds in the current box: at 0 the next sound replaces the clip, above 0
	/// it is layered as a one-shot.
	/// </summary>
	private int openedSoundCounter;

	private void OnClick()
	{
		if (skipDelayDone)
		{
			animator.SetTrigger("Skip");
		}
	}

	protected override void Awake()
	{
		view = string.Empty;
		audioSource = GetComponent<AudioSource>();
		animator = GetComponent<Animator>();

		// The first click on the reward button opens the box. The handler replaces itself with an
		// empty one so repeat taps do nothing, clears any previous run and starts ShowRewards.
		RewardsButton.onClickHandler = delegate
		{
			animator.SetTrigger("OpenBox");
			audioSource.clip = boxOpenSound;
			audioSource.Play();
			RewardsButton.onClickHandler = delegate
			{
			};
			CleanupAfterShow();
			showRewardsCoroutine = StartCoroutine(ShowRewards());
		};

		// Advances one reward per call. With rewards left, it removes the shown one and returns if
		// more remain; otherwise it falls through. For example, with two rewards the first call
		// returns, and the second goes on to the schedule or close logic.
		CollectButton.onClickHandler = delegate
		{
			if (BoxRewards.Count > 0)
			{
				animator.SetTrigger("Collect");
				BoxRewards.RemoveAt(0);

				if (BoxRewards.Count > 0)
				{
					return;
				}
			}

			// If we have further rewards, we want to display them now
			if (RewardsSchedule.Count > 0)
			{
				// Rearms the reward button for the next scheduled box and resets the opened-sound
				// counter. This happens before the scheduled action runs and refills BoxRewards.
				RewardsButton.onClickHandler = delegate
				{
					openedSoundCounter = 0;
					animator.SetTrigger("OpenBox");
					audioSource.clip = boxOpenSound;
					audioSource.Play();
					RewardsButton.onClickHandler = delegate
					{
					};
					CleanupAfterShow();
					showRewardsCoroutine = StartCoroutine(ShowRewards());
				};
				OnOutroFinish();
				StartSchedule();
			}
			else
			{
				// No boxes remain: the collect button is disarmed so the closing steps cannot run
				// twice, then SUMMARY_POPUPS_DISPLAYED is sent.
				CollectButton.onClickHandler = delegate
				{
				};
				if (!string.IsNullOrEmpty(view))
				{
					SceneLoader.Instance.LoadMainMenu(view);
				}
				else
				{
					Hide();
					OnOutroFinish();
				}
				OnPopupsDisplayed();
				openedSoundCounter = 0;
			}
		};
	}

	/// <summary>
	/// Resets state left by a previous ShowRewards run. Clearing the Collect trigger stops a tap
	/// made during the last box from advancing the first reward of the next one.
	/// </summary>
	private void CleanupAfterShow()
	{
		if (showRewardsCoroutine != null)
		{
			StopCoroutine(showRewardsCoroutine);
		}

		animator.ResetTrigger("Collect");

		foreach (GameObject spawnedPrefab in spawnedPrefabs)
		{
			Object.Destroy(spawnedPrefab);
		}
	}

	public struct Events
	{
		/// <summary>
		/// Event name dispatched by OnPopupsDisplayed after the last box is collected and the
		/// schedule is empty.
		/// </summary>
		public const string SUMMARY_POPUPS_DISPLAYED = "PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED";
	}

	/// <summary>
	/// Displays BoxRewards one at a time, paced by the Animator. Each reward waits until the state
	/// leaves NextReward, spawns and labels its model, then waits for NextReward again before
	/// destroying it. When the list is empty, it fades out and calls the collect handler itself;
	/// the handler finds no rewards and moves on to the schedule or closes.
	/// </summary>
	private IEnumerator ShowRewards()
	{
		while (BoxRewards.Count > 0)
		{
			while (animator.GetCurrentAnimatorStateInfo(0).IsName("NextReward"))
			{
				yield return null;
			}

			// The loop always shows the head of the list, because the collect handler and the end
			// of this loop both remove from the front.
			BoxReward reward = BoxRewards[0];

			GameObject prefab = Instantiate(reward.RewardPrefab);
			spawnedPrefabs.Add(prefab);

			Vector3 worldPos = prefab.transform.position;
			Vector3 scale = prefab.transform.localScale;

			LoadIconOnStart loadIcon = prefab.GetComponentInChildren<LoadIconOnStart>();

			// Weapons get a model from the menu gun loader when that instance exists. Other
			// rewards, or weapons without the loader, load TextureName as an icon if the prefab
			// has a LoadIconOnStart.
			if (reward.Weapon != null && GunPrefabLoaderToMenuScript.instance != null)
			{
				GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(prefab.transform.GetChild(0).gameObject, reward.Weapon);
			}
			else if (loadIcon)
			{
				loadIcon.LoadTexture(reward.TextureName, GameConsts.WEAPON_ICONS_BUNDLE_NAME);
			}

			// The prefab's own spawn position and scale are reapplied as local values after
			// reparenting under RewardPrefab. This keeps the prefab's authored offset relative to
			// the popup.
			prefab.transform.parent = RewardPrefab.transform;
			prefab.transform.localPosition = worldPos;
			prefab.transform.localScale = scale;

			this.RewardLabel.text = reward.RewardName;

			while (!animator.GetCurrentAnimatorStateInfo(0).IsName("NextReward"))
			{
				yield return null;
			}

			Destroy(prefab);
			// The collect handler may already have removed this reward with RemoveAt(0), so the
			// removal is guarded.
			if (BoxRewards.Contains(reward))
			{
				BoxRewards.Remove(reward);
			}
		}

		animator.SetTrigger("FadeOut");

		yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
		CollectButton.onClickHandler();
	}

	private IEnumerator SkipDelay()
	{
		yield return new WaitForSeconds(0.7f);
		this.skipDelayDone = true;
	}

	private void OnPopupsDisplayed()
	{
		Evt.Dispatch(Events.SUMMARY_POPUPS_DISPLAYED);
	}

	public void OnDestroy()
	{
		RewardsSchedule.Clear();
	}

	/// <summary>
	/// Starts the next schedule, if there is one. Do not call if you still want to add rewards to the same schedule.
	/// </summary>
	public void StartSchedule()
	{
		// The head action runs while it is still in the list and is removed only after it returns.
		if (RewardsSchedule.Count > 0)
		{
			RewardsSchedule[0].Invoke();
			RewardsSchedule.RemoveAt(0);
		}
	}

	public override void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Popup kinds for Show. Queued params are cast to this type; any other value hits the default
	/// case and skips the visual setup.
	/// </summary>
	public enum Type
	{
		rankUp = 1,
		basicBox = 2,
		specialBox = 3,
		weaponBox = 4
	}

	/// <summary>
	/// Show(false, popupType) does not queue: the box opens at once, over the popup whose rewards it
	/// shows (the mission success popup stays displayed behind it).
	/// </summary>
	public void Show(Type popupType)
	{
		// When the base Show(false, popupType) returns false, setup stops here and the popup stays
		// as it was.
		if (!Show(false, popupType))
			return;

		gameObject.SetActive(true);
		// Starts the 0.7 second timer after which a tap may skip the animation.
		StartCoroutine(SkipDelay());

		switch (popupType)
		{
			case Type.rankUp:
				RanksDefinition ranks = PersistentAssets.instance.ranks;
				// GetRank turns the stored XP into a zero-based rank index. The message shows it
				// plus one, so index 4 reads as rank 5.
				int rank = ranks.GetRank(UserPreferences.XpCount);
				TextureLoader.ActiveInstance.LoadAndSetTexture(this.RankIcon, ranks.ranks[rank].textureName, GameConsts.RANKS_BUNDLE_NAME, 160, 160, null);
				this.RankUpMessage.text = Localization.Get("missionRewardsRank") + " " + (rank + 1);
				this.RankUpDescription.text = string.Format(Localization.Get("missionRewardsPromotion"), ranks.GetRankName(rank).ToUpper());
				animator.SetTrigger("Start");
				break;

			case Type.basicBox:
				// Crate texture indexes 0, 1 and 2 belong to basic, special and weapon boxes, each
				// clamped to the last texture. For example, with two textures a weapon box uses
				// index 1.
				int crateTextureIndex = Mathf.Min(0, this.crateTextures.Length - 1);
				crateRenderer.material.mainTexture = this.crateTextures[crateTextureIndex];
				animator.SetTrigger("OnlyBox");
				break;
			case Type.specialBox:
				crateTextureIndex = Mathf.Min(1, this.crateTextures.Length - 1);
				crateRenderer.material.mainTexture = this.crateTextures[crateTextureIndex];
				animator.SetTrigger("OnlyBox");
				break;
			case Type.weaponBox:
				crateTextureIndex = Mathf.Min(2, this.crateTextures.Length - 1);
				crateRenderer.material.mainTexture = this.crateTextures[crateTextureIndex];
				animator.SetTrigger("OnlyBox");
				break;
			default:
				break;
		}

		OnIntroFinish();
	}

	/// <summary>
	/// Builds rank-up rewards for newRank: an optional energy refill and grenade, then either the
	/// rank's gun or, if none is set or it is already owned, the rank's hard currency. SetRewards
	/// grants them immediately, and the analytics amount stays 0 when the gun is given.
	/// </summary>
	public void SetRankUpReward(int newRank, Action onCollectAll = null)
	{
		RanksDefinition lRanksDef = PersistentAssets.instance.ranks;

		var prizeForLevelUp = 0f;
		List<BoxReward> lRankUpBonus = new List<BoxReward>();

		if (lRanksDef.GetEnergyReward(newRank))
		{
			lRankUpBonus.Add(
				new BoxReward(EnergyRewardPrefab, "[E7B008]" + "100%" + "[-] " + Localization.Get("missionRewardsEnergy"), delegate
							{
								DailyChallengeController.RefillEnergyToMax();
							}));
		}

		if (lRanksDef.GetGrenadeReward(newRank))
		{
			lRankUpBonus.Add(new BoxReward(GrenadeRewardPrefab, "[E7B008]+1[-] " + Localization.Get("itemGrenade"), delegate
			{
				UserPreferences.Grenades++;
			}));
		}

		WeaponItem gunReward = lRanksDef.GetGunReward(newRank);
		if (gunReward != null)
		{
			AssetBundleManager.PreLoadAssetBundle(gunReward.WeaponBundleName);
		}
		if (EquipmentManager.Instance.GetBoughtWeapons().Contains(gunReward))
		{
			gunReward = null;
		}

		if (gunReward != null)
		{
			// availableSkins[0] supplies the icon, so the gun needs at least one skin. Granting
			// sets its key to 1 and, when the rank's equipOnReward is set, equips it in the pistol
			// slot.
			lRankUpBonus.Add(new BoxReward(GunRewardPrefab, gunReward.LocalizedName.ToUpper(), delegate
			{
				Galnovia.PersistentData.SetInt(gunReward.itemKey, 1);
				if (lRanksDef.ranks[newRank].equipOnReward)
				{
					PersistentDataAccessors.EquipItemToSlot("pistol", gunReward.itemKey);
				}
			}, gunReward.availableSkins[0].iconTextureName, gunReward));
		}
		else
		{
			prizeForLevelUp = lRanksDef.GetHardCurrency(newRank);
			lRankUpBonus.Add(
				new BoxReward(EaglesRewardPrefab, "[E7B008]+" + prizeForLevelUp + "[-] " + Localization.Get("eagles"), delegate
							{
								UserPreferences.HardCurrency += prizeForLevelUp;
							}));
		}

		SetRewards(lRankUpBonus.ToArray(), onCollectAll);

		Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "rankUpBonus", 0, (int)prizeForLevelUp);

	}

	/// <summary>
	/// Weighted random index. randomNumber is drawn from 0 to weightSum inclusive, and the first
	/// cumulative span not below it wins. For weights {90, 100, 90} the spans are {90, 190, 280}:
	/// draws 0-90 give 0 (91 outcomes), 91-190 give 1, and 191-280 give 2. An empty array throws
	/// from Aggregate.
	/// </summary>
	public static int GetRandomReward(int[] weights)
	{
		int weightSum = weights.Aggregate((a,b) => b+a);
		int[] spans = new int[weights.Length];
		int index = 0;

		int randomNumber = UnityEngine.Random.Range(0, weightSum + 1);

		spans[0] = weights[0];

		for (int i = 1; i < weights.Length; i++)
		{  // Start at 1, so 2nd element.
			spans[i] = spans[i - 1] + weights[i];
		}

		// The index check stops at the last entry, so the walk never reads past the spans array.
		while (randomNumber > spans[index] && index != weights.Length - 1)
		{  // Stop at n-1 element
			index++;
		}

		return (index);
	}

	/// <summary>
	/// Star bonus: one random boost type with a weighted amount, plus weighted coins and eagles,
	/// all granted at once.
	/// </summary>
	public void SetStarBonusRewards(string bonusReason, int starBonusCoinsMin = 20, int starBonusCoinsMax = 25)
	{
		var eaglesProbList = new[] { 1, 2, 3 };
		var eaglesWeights = new [] { 90, 100, 90 };

		var coinsProbList = new[] { 3000, 3500, 4000, 5000, 7500, 10000 };
		// These weights sum to 316, giving spans ending 315 and 316. So 10000 coins comes only
		// from a draw of exactly 316, a 1 in 317 chance.
		var coinsWeights = new [] { 100, 100, 90, 20, 5, 1 };

		var boostsAmountList = new int[] { 1, 2, 3 };
		var boostsAmountWeights = new [] { 50, 5, 1 };


		var eagles = eaglesProbList[GetRandomReward(eaglesWeights)];
		var coins = coinsProbList[GetRandomReward(coinsWeights)];
		var boostAmout = boostsAmountList[GetRandomReward(boostsAmountWeights)];

		// Range with int bounds excludes the maximum, so boostType is 0 (grenade), 1 (medkit) or 2
		// (adrenaline, the default below).
		var boostType = UnityEngine.Random.Range(0, 3);

		var boostLocname = "itemAdrenaline";
		var boostPref = AdrenalineRewardPrefab; 
		if (boostType == 0) 
		{
			boostLocname = "itemGrenade";
			boostPref = GrenadeRewardPrefab;
		}
		else if (boostType == 1)
		{
			boostLocname = "itemMedkit";
			boostPref = MedkitRewardPrefab;
		}

		SetRewards(new[]
		{
			new BoxReward(boostPref, "[E7B008]+" + boostAmout + "[-] " + Localization.Get(boostLocname), delegate
			{
				if (boostType == 0)
				{
					UserPreferences.Grenades += boostAmout;
				}
				else if (boostType == 1)
				{
					UserPreferences.Medkits += boostAmout;
				}
				else
				{
					UserPreferences.Adrenalines += boostAmout;
				}
			}),
			new BoxReward(CoinRewardPrefab, "[E7B008]+" + coins + "[-] " + Localization.Get("coins"), delegate
			{
				UserPreferences.SoftCurrency += coins;
			}),
			new BoxReward(EaglesRewardPrefab, "[E7B008]+" + eagles + "[-] " + Localization.Get("eagles"), delegate
			{
				UserPreferences.HardCurrency += eagles;
			})
		});

		Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", bonusReason, coins, eagles);
	}

	/// <summary>
	/// A paid basic crate (price above 0) gives a boost, coins and eagles and logs a purchase. A
	/// free one gives just coins and eagles and logs a bonus.
	/// </summary>
	public void SetBasicCrateRewards(int price)
	{
		var bonusReason = price <= 0 ? "freeBasicCrateBonus" : "basicCrateBonus"; 

		var eaglesProbList = new[] { 1, 2, 3, 5, 10 };
		var eaglesWeights = new[] { 100, 50, 10, 5, 1 };

		var coinsProbList = new[] { 400, 500, 600, 800, 1000, 1200, 2000 };
		var coinsWeights = new[] { 20, 50, 50, 40, 10, 5, 1 };

		var boostsAmountList = new[] { 1, 2, 3 };
		var boostsAmountWeights = new[] { 100, 5, 1 };

		var eagles = eaglesProbList[GetRandomReward(eaglesWeights)];
		var coins = coinsProbList[GetRandomReward(coinsWeights)];
		var boostAmout = boostsAmountList[GetRandomReward(boostsAmountWeights)];

		var boostType = UnityEngine.Random.Range(0, 3);

		var boostLocname = "itemAdrenaline";
		var boostPref = AdrenalineRewardPrefab; 
		if (boostType == 0) 
		{
			boostLocname = "itemGrenade";
			boostPref = GrenadeRewardPrefab;
		}
		else if (boostType == 1)
		{
			boostLocname = "itemMedkit";
			boostPref = MedkitRewardPrefab;
		}

		if (price > 0)
		{
			SetRewards(new[]
			{
				new BoxReward(boostPref, "[E7B008]+" + boostAmout + "[-] " + Localization.Get(boostLocname), delegate
				{
					if (boostType == 0)
					{
						UserPreferences.Grenades += boostAmout;
					}
					else if (boostType == 1)
					{
						UserPreferences.Medkits += boostAmout;
					}
					else
					{
						UserPreferences.Adrenalines += boostAmout;
					}
				}),
				new BoxReward(CoinRewardPrefab, "[E7B008]+" + coins + "[-] " + Localization.Get("coins"), delegate
				{
					UserPreferences.SoftCurrency += coins;
				}),
				new BoxReward(EaglesRewardPrefab, "[E7B008]+" + eagles + "[-] " + Localization.Get("eagles"), delegate
				{
					UserPreferences.HardCurrency += eagles;
				})
			});
		}
		else
		{
			SetRewards(new[]
			{
				new BoxReward(CoinRewardPrefab, "[E7B008]+" + coins + "[-] " + Localization.Get("coins"), delegate
				{
					UserPreferences.SoftCurrency += coins;
				}),
				new BoxReward(EaglesRewardPrefab, "[E7B008]+" + eagles + "[-] " + Localization.Get("eagles"), delegate
				{
					UserPreferences.HardCurrency += eagles;
				})
			});
		}

		if (price > 0)
		{
			Evt<string, int, int, int, WeaponItem>.Dispatch("GameAnalytics.CrateBought", bonusReason, price, eagles, coins, null);
		}
		else
		{
			Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", bonusReason, coins, eagles);
		}
	}

	public void SetSpecialCrateRewards(int price)
	{
		var bonusReason = price <= 0 ? "freeSpecialCrateBonus" : "specialCrateBonus"; 

		var eaglesProbList = new[] { 5, 10, 25, 30, 60 };
		var eaglesWeights = new[] { 70, 60, 25, 20, 1 };

		var coinsProbList = new[] { 3000, 3500, 4000, 5000, 7500, 10000 };
		var coinsWeights = new[] { 50, 40, 30, 20, 5, 1 };

		var boostsAmountList = new[] { 1, 2, 3 };
		var boostsAmountWeights = new[] { 50, 5, 1 };

		// Free special crates swap to the basic crate's lower eagle values, with their own
		// weights.
		if (price <= 0)
		{
			eaglesProbList = new[] { 1, 2, 3, 5, 10 };
			eaglesWeights = new[] { 15, 60, 25, 15, 6 };
		}

		var eagles = eaglesProbList[GetRandomReward(eaglesWeights)];
		var coins = coinsProbList[GetRandomReward(coinsWeights)];
		var boostAmout = boostsAmountList[GetRandomReward(boostsAmountWeights)];

		var boostType = UnityEngine.Random.Range(0, 3);

		var boostLocname = "itemAdrenaline";
		var boostPref = AdrenalineRewardPrefab; 
		if (boostType == 0) 
		{
			boostLocname = "itemGrenade";
			boostPref = GrenadeRewardPrefab;
		}
		else if (boostType == 1)
		{
			boostLocname = "itemMedkit";
			boostPref = MedkitRewardPrefab;
		}
		SetRewards(new[]
		{
			new BoxReward(boostPref, "[E7B008]+" + boostAmout + "[-] " + Localization.Get(boostLocname), delegate
			{
				if (boostType == 0)
				{
					UserPreferences.Grenades += boostAmout;
				}
				else if (boostType == 1)
				{
					UserPreferences.Medkits += boostAmout;
				}
				else
				{
					UserPreferences.Adrenalines += boostAmout;
				}
			}),
			new BoxReward(CoinRewardPrefab, "[E7B008]+" + coins + "[-] " + Localization.Get("coins"), delegate
			{
				UserPreferences.SoftCurrency += coins;
			}),
			new BoxReward(EaglesRewardPrefab, "[E7B008]+" + eagles + "[-] " + Localization.Get("eagles"), delegate
			{
				UserPreferences.HardCurrency += eagles;
			})
		});

		if (price > 0)
		{
			Evt<string, int, int, int, WeaponItem>.Dispatch("GameAnalytics.CrateBought", bonusReason, price, eagles, coins, null);
		}
		else
		{
			Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", bonusReason, coins, eagles);
		}
	}

	public void SetWeaponCrateRewards(int price)
	{
		// Uses the coin-and-eagle bundle when no crate weapon is returned. Otherwise the crate
		// holds just that weapon, and the collect button reads as an equip action.
		var weapon = EquipmentManager.Instance.GetRandomWeaponForCrate() as WeaponItem;
		if (weapon == null || UnityEngine.Random.value >= 1f)
		{
			var eaglesProbList = new[] { 10, 15, 25, 30, 50, 100 };
			var eaglesWeights = new[] { 30, 25, 15, 15, 5, 1 };
			var eagles = eaglesProbList[GetRandomReward(eaglesWeights)];

			var coinsProbList = new[] { 3000, 3500, 4000, 5000, 15000, 20000 };
			var coinsWeights = new[] { 25, 20, 20, 15, 5, 1 };
			var coins = coinsProbList[GetRandomReward(coinsWeights)];

			var boostsAmountList = new[] { 1, 2, 3 };
			var boostsAmountWeights = new[] { 50, 5, 1 };

			// Five fixed slots: an adrenaline, grenade and medkit reward, each with a separately
			// rolled amount in its label, followed by coins and eagles.
			var rewardElements = new BoxReward[5];

			var boostLocname = "itemAdrenaline";
			var boostPref = AdrenalineRewardPrefab; 
			var boostAmount = boostsAmountList[GetRandomReward(boostsAmountWeights)];
			rewardElements[0] = (new BoxReward(boostPref, "[E7B008]+" + boostAmount + "[-] " + Localization.Get(boostLocname), delegate
			{
				UserPreferences.Adrenalines += boostAmount;
			}));

			boostLocname = "itemGrenade";
			boostPref = GrenadeRewardPrefab;
			boostAmount = boostsAmountList[GetRandomReward(boostsAmountWeights)];
			rewardElements[1] = (new BoxReward(boostPref, "[E7B008]+" + boostAmount + "[-] " + Localization.Get(boostLocname), delegate
			{
				UserPreferences.Grenades += boostAmount;
			}));

			boostLocname = "itemMedkit";
			boostPref = MedkitRewardPrefab;
			boostAmount = boostsAmountList[GetRandomReward(boostsAmountWeights)];
			rewardElements[2] = (new BoxReward(boostPref, "[E7B008]+" + boostAmount + "[-] " + Localization.Get(boostLocname), delegate
			{
				UserPreferences.Medkits += boostAmount;
			}));

			rewardElements[3] = (new BoxReward(CoinRewardPrefab, "[E7B008]+" + coins + "[-] " + Localization.Get("coins"), delegate
			{
				UserPreferences.SoftCurrency += coins;
			}));

			rewardElements[4] = (new BoxReward(EaglesRewardPrefab, "[E7B008]+" + eagles + "[-] " + Localization.Get("eagles"), delegate
			{
				UserPreferences.HardCurrency += eagles;
			}));

			SetRewards(rewardElements);

			Evt<string, int, int, int, WeaponItem>.Dispatch("GameAnalytics.CrateBought", "weaponCrateBonus", price, eagles, coins, null);
		}
		else
		{
			AssetBundleManager.PreLoadAssetBundle(weapon.WeaponBundleName);

			this.collectButtonText.text = Localization.Get("actionEquip");

			SetRewards(new[]
			{
				new BoxReward(GunRewardPrefab, weapon.LocalizedName.ToUpper(), delegate
				{
					// Adds the weapon, equips the item GetSecondaryWeapon returns into the pistol
					// slot, then puts the new weapon in the weapon slot.
					PersistentDataAccessors.AddItemFree(weapon, 1);
					PersistentDataAccessors.EquipItemToSlot("pistol", EquipmentManager.Instance.GetSecondaryWeapon().itemKey);
					PersistentDataAccessors.EquipItemToSlot("weapon", weapon.itemKey);
				}, weapon.availableSkins[0].iconTextureName, weapon),
			});

			Evt<string, int, int, int, WeaponItem>.Dispatch("GameAnalytics.CrateBought", "weaponCrateBonus", price, 0, 0, weapon);
		}
	}

	/// <summary>
	/// Fixed bundle of one grenade, one medkit and one adrenaline; analytics gets zero coins and
	/// eagles.
	/// </summary>
	public void SetBoostRewards(string bonusReason)
	{
		SetRewards(new[]
		{
			new BoxReward(GrenadeRewardPrefab, "[E7B008]+1[-] " + Localization.Get("itemGrenade"), delegate
			{
				UserPreferences.Grenades++;
			}),
			new BoxReward(MedkitRewardPrefab, "[E7B008]+1[-] " + Localization.Get("itemMedkit"), delegate
			{
				UserPreferences.Medkits++;
			}),
			new BoxReward(AdrenalineRewardPrefab, "[E7B008]+1[-] " + Localization.Get("itemAdrenaline"), delegate
			{
				UserPreferences.Adrenalines++;
			})
		});
		Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", bonusReason, 0, 0);
	}

	/// <summary>
	/// Grants a given weapon: marks it available in the arsenal, stores its key as 1 and equips it
	/// the same way a weapon crate does.
	/// </summary>
	public void SetGunReward(WeaponItem weapon)
	{
		this.collectButtonText.text = Localization.Get("actionEquip");

		SetRewards(new[]
		{
			new BoxReward(GunRewardPrefab, weapon.LocalizedName.ToUpper(), delegate
			{
				weapon.AvailableInArsenal = true;
				Galnovia.PersistentData.SetInt(weapon.itemKey, 1);
				PersistentDataAccessors.EquipItemToSlot("pistol", EquipmentManager.Instance.GetSecondaryWeapon().itemKey);
				PersistentDataAccessors.EquipItemToSlot("weapon", weapon.itemKey);
			}, weapon.availableSkins[0].iconTextureName, weapon),
		});

		Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "weaponBonus", 0, 0);
	}

	/// <summary>
	/// Counts a box as opened, copies rewards into BoxRewards for ShowRewards, and grants every
	/// reward right away, so the player keeps them even if the animation is stopped.
	/// </summary>
	public void SetRewards(BoxReward[] rewards, Action onCollectAll = null)
	{
		UserPreferences.LifeTimeBoxesOpened++;
		BoxRewards = rewards.ToList();
		CollectRewards(onCollectAll);
	}

	/// <summary>
	/// Sizes a reward icon. If the sprite's atlas has spriteName, the sprite is made pixel perfect,
	/// scaled to height size with its aspect kept, and any UITexture on it is hidden. Otherwise the
	/// sprite is hidden, and a transparent UITexture at the same depth loads spriteName from the
	/// weapon icon bundle, capped at 512, and fades in once loaded.
	/// </summary>
	private void SetIconSize(UISprite sprite, string spriteName, int size = 50)
	{
		if (sprite == null)
		{
			DDebug.LogError("Something went wrong, sprite is null in SetIconSize");
			return;
		}

		sprite.spriteName = spriteName;
		if (sprite != null && sprite.atlas != null && sprite.atlas.GetSprite(spriteName) != null)
		{
			sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			sprite.MakePixelPerfect();
			sprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			sprite.height = size;

			UITexture texture = sprite.gameObject.GetComponent<UITexture>();
			if (texture != null)
			{
				texture.enabled = false;
			}
		}
		else
		{
			int maximumSize = 512;
			sprite.enabled = false;
			var uiTexture = sprite.gameObject.AddComponent<UITexture>();
			uiTexture.depth = sprite.depth;
			uiTexture.alpha = 0;

            Debug.Log("REWARD : " + spriteName);

			TextureLoader.ActiveInstance.LoadAndSetTexture(uiTexture, spriteName, GameConsts.WEAPON_ICONS_BUNDLE_NAME, maximumSize, size, TextureLoader.ActiveInstance.TweenAlphaOnLoaded);
		}

	}

	/// <summary>
	/// Queued shows must carry exactly one parameter, the popup Type.
	/// </summary>
	protected override void ShowDequeuedPopup(object[] showParams)
	{
		if(showParams.Length == 1)
		{
			Show((Type) showParams[0]);
		}
		else
		{
			DDebug.LogError("Trying to show dequeued popup with wrong number of params");
		}
	}

	/// <summary>
	/// Runs each reward's onCollect in list order, then onCollectAll once; an empty list still runs
	/// onCollectAll.
	/// </summary>
	public void CollectRewards(Action onCollectAll = null)
	{
		foreach (BoxReward box in BoxRewards)
		{
			box.onCollect();
		}
		if (onCollectAll != null)
		{
			onCollectAll();
		}
	}

	public void PlayBoxOpenedSoundForce()
	{
		audioSource.clip = RankUpSound;
		audioSource.Play();
	}
	
	public void PlayRankUpSound()
	{
		audioSource.clip = RankUpSound;
		audioSource.Play();
	}

	/// <summary>
	/// The first opened sound of a box replaces the clip and restarts the source. Later ones use
	/// PlayOneShot so they layer over it without cutting it off.
	/// </summary>
	public void PlayBoxOpenedSound()
	{
		if (openedSoundCounter == 0)
		{
			audioSource.clip = boxOpenedSound;
			audioSource.Play();
		}
		else
		{
			audioSource.PlayOneShot(anotherOpenedSound);
		}
		openedSoundCounter++;
	}

	public void PlayBoxFlyInSound()
	{
		audioSource.clip = boxFlyInSound;
		audioSource.Play();
	}
}
