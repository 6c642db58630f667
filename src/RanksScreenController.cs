/*
 * Fills in the rank screen each time it is enabled. It finds the rank for the player's XP, then
 * shows the level number, rank name and icon, progress within the current rank, and XP against the
 * next threshold. The icon made in OnEnable is destroyed in OnDisable, so every enable builds a
 * new one.
 */
#define CSHARP_CODE_STRIPPING


using UnityEngine;
using UnityHelpers;

public class RanksScreenController : MonoBehaviour
{

	[SerializeField] UnityEngine.Transform rankIconCurrentContainerT;
		
	[SerializeField] UILabelExt rankLevelDescriptionText;
	[SerializeField] UILabelExt rankNameCurrentText;
	[SerializeField]	UILabelExt nextRankXp;

	[SerializeField] UIProgressBar rankProgressBar;

	GameObject currentRankGameObject;

	void OnEnable()
	{
		RanksDefinition ranks = MonoSingleton<PersistentAssets>.instance.ranks;
		float currentXp = UserPreferences.XpCount;
		int indexOfCurrentRank = ranks.GetRank((int)currentXp);
		
		// The rank index is zero-based, so index 0 shows as level 1.
		rankLevelDescriptionText.text = Localization.Get("ranksLevel") + " " + (indexOfCurrentRank + 1);
		float currentRankXpCount = ranks.GetXpForRankIndex(indexOfCurrentRank);
		float nextRankXpCount = ranks.GetXpForRankIndex(indexOfCurrentRank + 1);
		rankNameCurrentText.text = ranks.GetRankName(indexOfCurrentRank);
	  
		currentRankGameObject = SetRankIcon(rankIconCurrentContainerT, ranks.CreateRankIcon(indexOfCurrentRank));

		// Fraction of the way through the current rank, e.g. 150 XP between thresholds 100 and 300
		// gives 0.25; at the last rank both thresholds are equal and the bar shows full.
		float progressBarValue = nextRankXpCount > currentRankXpCount ? (currentXp - currentRankXpCount) / (nextRankXpCount - currentRankXpCount) : 1f;
		rankProgressBar.value = progressBarValue;



		// Shows current XP over the next rank's threshold, with NGUI colour markup on the XP
		// suffix.
		nextRankXp.text = currentXp + "/" + nextRankXpCount + " [E7B008]XP";
	}

	void OnDisable()
	{
		currentRankGameObject.SetActive(false);
		NGUITools.Destroy(currentRankGameObject);
		currentRankGameObject = null;
	}

	GameObject SetRankIcon(UnityEngine.Transform container, GameObject icon)
	{
		icon.transform.parent = container;

		icon.transform.localPosition = UnityEngine.Vector3.zero;


		UITexture rankIconTexture = icon.GetComponent<UITexture>();
		rankIconTexture.MakePixelPerfect();

		// Sizes the container to three quarters of the icon's pixel-perfect size; for example,
		// 128x128 becomes 96x96.
		container.GetComponent<UIWidget>().SetDimensions((int)(rankIconTexture.localSize.x * 0.75f), (int)(rankIconTexture.localSize.y * 0.75f));
		return icon;
	}


}
