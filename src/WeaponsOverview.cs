/*
 * Each time the overview is enabled, shows the promo cloud with the current percent off when any
 * weapon promo exists, otherwise hides it.
 */
using UnityEngine;

public class WeaponsOverview : MonoBehaviour {
    [SerializeField]
    private PromoCloud _PromoCloud;


    private void OnEnable()
    {
        if (WeaponArsenalPromoManager.IsAnyPromo())
        {
            _PromoCloud.gameObject.SetActive(true);
            _PromoCloud.SetPromo(WeaponArsenalPromoManager.GetPromoPercentOff());
        }
        else
        {
            _PromoCloud.gameObject.SetActive(false);
        }
    }
}
