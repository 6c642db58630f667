/*
 * A popup that asks which of two weapon slots a given weapon goes into. Awake wires each slot
 * button and the cancel button to handlers, and Show stores the weapon and callbacks, draws the
 * current slot icons and fades the panel in. A slot click saves the choice once, updates that
 * slot's icon, runs the success callback and then fades out through Hide. Queued showings return
 * through ShowDequeuedPopup, which unpacks the stored arguments back into Show.
 */
using System;
using Action = System.Action;
using UnityEngine;
using UnityHelpers;

public class SlotSelection : AbstractPopup
{
	[SerializeField]
	private WeaponSlotButton[] Slots;
	[SerializeField]
	private GameObject CancelButton;

	private WeaponItem _weaponToEquip;
	private UIPanel _panel;
	private Action _onSuccess;
	private Action _onCancel;
	private bool _selected;

	public void Awake()
	{
		_panel = GetComponent<UIPanel>();

		for (int i = 0; i < Slots.Length; i++)
		{
			// Copies the loop index so each closure keeps its own slot number instead of sharing
			// the loop variable, which would end at Slots.Length.
			var index = i;
			Slots[i].gameObject.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
			{
				EquipWeaponToSlot(index);
			};
		}

		CancelButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
		{
			Hide();

			if (_onCancel != null)
			{
				_onCancel();
			}
		};
	}

	public void Show(WeaponItem weapon, Action onSuccess = null, Action onCancel = null)
	{
		// The arguments go to the base in the same order ShowDequeuedPopup unpacks them; when the
		// base returns false, nothing below runs.
		if (!base.Show(false, weapon, onSuccess, onCancel))
		{
			return;
		}

		gameObject.SetActive(true);

		// Reset on each showing so exactly one slot click is accepted; EquipWeaponToSlot sets it
		// to ignore further clicks during the fade-out.
		_selected = false;

		_weaponToEquip = weapon;
		_onSuccess = onSuccess;
		_onCancel = onCancel;

		SetIconToSlot(Slots[0], EquipmentManager.Instance.GetSecondaryWeapon());

		// Slot 1 is only redrawn when a primary weapon exists, so otherwise it keeps its previous
		// icon, unlike slot 0, which is always set.
		if (EquipmentManager.Instance.GetPrimaryWeapon() != null)
		{
			SetIconToSlot(Slots[1], EquipmentManager.Instance.GetPrimaryWeapon());
		}

		if (_panel)
		{
			// Starts fully transparent so the 0.25 fade to alpha 1 is visible, and OnIntroFinish
			// runs only after it ends.
			_panel.alpha = 0f;

			FadeUIPanelTo fadePanelIn = new FadeUIPanelTo(1f, .25f);
			Call callback = new Call(delegate
			{
				OnIntroFinish();
			});

			Sequence showSequence = new Sequence(fadePanelIn, callback);
			showSequence.Start(gameObject);
		}
		else
		{
			OnIntroFinish();
		}
	}

	public override void Hide()
	{
		if (_panel)
		{
			_panel.alpha = 1f;

			FadeUIPanelTo fadePanelIn = new FadeUIPanelTo(0f, .25f);
			Call callback = new Call(delegate
			{
				// Deactivation waits until the fade-out callback so the panel stays visible while
				// fading.
				gameObject.SetActive(false);
				OnOutroFinish();
			});

			Sequence showSequence = new Sequence(fadePanelIn, callback);
			showSequence.Start(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
			OnOutroFinish();
		}
	}

	private void EquipWeaponToSlot(int slotIndex)
	{
		if (!_selected)
		{
			if (slotIndex == 0)
			{
				if (PersistentDataAccessors.GetEquippedItemInSlot("pistol") != _weaponToEquip.itemKey)
				{
					PersistentDataAccessors.EquipItemToSlot("weapon", _weaponToEquip.itemKey);
				}
			}
			else if (slotIndex == 1)
			{
				if (PersistentDataAccessors.GetEquippedItemInSlot("weapon") != _weaponToEquip.itemKey)
				{
					PersistentDataAccessors.EquipItemToSlot("pistol", _weaponToEquip.itemKey);
				}
			}

			_selected = true;
			SetIconToSlot(Slots[slotIndex], _weaponToEquip);

			if (_onSuccess != null)
			{
				_onSuccess();
			}

			Hide();
		}
	}

	private void SetIconToSlot(WeaponSlotButton slot, WeaponItem weapon)
	{
		slot.SetIcon(weapon);
	}

	protected override void ShowDequeuedPopup(object[] showParams)
	{
		if (showParams != null && showParams.Length > 0)
		{
			// Only argument counts of 1, 2 or 3 reach Show; any other non-zero count is dropped
			// without a log, and wrong element types make the casts throw.
			if (showParams.Length == 3)
			{
				Show((WeaponItem)showParams[0], (Action)showParams[1], (Action)showParams[2]);
			}
			else if (showParams.Length == 2)
			{
				Show((WeaponItem)showParams[0], (Action)showParams[1]);
			}
			else if (showParams.Length == 1)
			{
				Show((WeaponItem)showParams[0]);
			}
		}
		else
		{
			DDebug.LogError("No arguments passed to AbstractPopup.Show()", LogTags.defaultTag);
		}
	}
}
