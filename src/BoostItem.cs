/*
 * A shop entry for a boost item that shows its price and owned count and hides the buy button once
 * the count reaches maxQuantity. Clicking it opens an info popup. Buying spends hard currency
 * through a confirmation popup. If the player cannot afford it, a purchase popup comes first, and
 * the confirmation follows only on that purchase's success.
 */
using System.IO;
using UnityEngine;

public class BoostItem : MonoBehaviour
{
	public	static char sep = Path.AltDirectorySeparatorChar;
	public static string pathToNametags = "Prefabs" + sep + "GUI" + sep + "items" + sep;
	
	[TextArea]
	public	string	itemDescription;
	
	public GearItem itemType;
	
	//too lazy to init UILabel outside of inspector
	public UILabel	priceLabel;
	public UILabel	currentQuantity;
	public UIButtonDelegate   buyButton;
	
	public int maxQuantity = 5;

	private void OnEnable()
	{
		// The handler, price and count are refreshed on every enable, so counts changed elsewhere
		// show when the entry is shown again.
		buyButton.onClickHandler = BuyItem;
		priceLabel.text = itemType.Price.ToString();
		SetQuantity();
		CheckIfMax();
	}
	
	private void OnClick()
	{
		ShowItemInfo();
	}

	private void ShowItemInfo()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> loadDelegate1 = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(
				Localization.Get(Localization.Get("InfoPopupHeader")),
				Localization.Get(itemDescription)
			);
		};
		PopupLoader.Instance.GetPopup(loadDelegate1);
	}
	
	private void SetQuantity()
	{
		currentQuantity.text = EquipmentManager.Instance.GetInventoryItemCount(itemType).ToString();
	}

	private void CheckIfMax()
	{
		// With maxQuantity 5, owning 5 or more hides the buy button, while owning 4 shows it.
		if(EquipmentManager.Instance.GetInventoryItemCount(itemType) >= maxQuantity)
			buyButton.gameObject.SetActive(false);
		else
			buyButton.gameObject.SetActive(true);
	}
	
	private void BuyItem()
	{
		// A balance equal to the price is enough to take the direct path.
		if(UserPreferences.HardCurrency >= itemType.Price)
		{
			PopupLoader.PopupDelegate<ConfirmationPopup> loadDelegate1 = delegate(ConfirmationPopup popup)
			{
				popup.Show(
					item: itemType,
					onSuccess: delegate
					{
						// itemType is cast with as, so it reaches BuyPowerup as non-null only when
						// it is a PowerupItem. The count and button are refreshed afterwards.
						PersistentDataAccessors.BuyPowerup(itemType as PowerupItem);
						CheckIfMax();
						SetQuantity();
					}
				);
			};
			PopupLoader.Instance.GetPopup(loadDelegate1);
		}
		else 
		{
			PopupLoader.PopupDelegate<PurchasePopup> loadDelegate1 = delegate(PurchasePopup purchasePopup)
			{
				purchasePopup.Show(
					price: itemType.Price,
					currencyIsSoft: false,
					requestReason: "BUY_BOOST",
					onSuccess:delegate
					{
						// After a successful currency purchase, the same confirmation flow as the
						// direct branch runs.
						PopupLoader.PopupDelegate<ConfirmationPopup> loadDelegate2 = delegate(ConfirmationPopup popup)
						{
							popup.Show(
								item: itemType,
								onSuccess: delegate
								{
									PersistentDataAccessors.BuyPowerup(itemType as PowerupItem);
									CheckIfMax();
									SetQuantity();
								}
							);
						};
						PopupLoader.Instance.GetPopup(loadDelegate2);
					},
					onFail: null,
					itemKey: string.Empty
				);
			};
			PopupLoader.Instance.GetPopup(loadDelegate1);
		}
	}
}
