/*
 * Exposes the most recently awakened panel through Instance and shows a reason followed by a
 * localized free-gift label in its Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreeGiftPanel : MonoBehaviour
{
	private const string FREE_GIFT_LABEL_KEY = "toGetFreeGift";

	public static FreeGiftPanel Instance;

	[SerializeField]	private Text _GiftReason;


	private void Awake()
	{
		Instance = this;
	}

	public void SetReason(string reason)
	{
		_GiftReason.text = reason + " " + Localization.Get(FREE_GIFT_LABEL_KEY, true);
	}

}
