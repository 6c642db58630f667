/*
 * Shows this object only while the player can afford an upgrade for the primary or secondary
 * weapon, chosen by isPrimary. It re-checks on enable and on every spend or earn event. Because
 * handlers are registered in Awake rather than OnEnable, a balance change can turn a hidden
 * indicator back on.
 */
using UnityEngine;

public class CanBuyUpgradeIndicator : MonoBehaviour
{
    public bool isPrimary;

    private void Awake()
    {
        EvtBase<EvtDelegate<int>>.Register("SpendSoftCurrency", OnBalanceChanged);
        EvtBase<EvtDelegate<int>>.Register("EarnSoftCurrency", OnBalanceChanged);
    }

    private void OnEnable()
    {
        Refresh();
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate<int>>.Unregister("SpendSoftCurrency", OnBalanceChanged);
        EvtBase<EvtDelegate<int>>.Unregister("EarnSoftCurrency", OnBalanceChanged);
    }

    private void OnBalanceChanged(int value)
    {
        Refresh();
    }

    public void Refresh()
    {
        WeaponItem weaponItem = isPrimary ? EquipmentManager.Instance.GetPrimaryWeapon() : EquipmentManager.Instance.GetSecondaryWeapon();
        if (EquipmentManager.Instance.HasMoneyForWeaponUpgrade(weaponItem))
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
