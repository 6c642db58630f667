/*
 * Drives one boost button. A click opens the powerup choice popup only when no boost is running
 * and the cooldown is over. UsePowerup spends the chosen item, shows its icon and listens for that
 * item's time and end events by item key. When the end event arrives, the button goes back to its
 * buy icon and a ten-second cooldown runs down through a repeating CoolingDown call that fills
 * cooldownIcon. The price and the cooldown are static, so every button instance shares them.
 */
using UnityEngine;
using UnityHelpers;

public class PowerupButton : MonoBehaviour
{
    #region Constants
    /// <summary>
    /// boostUsePrice starts at 2 and doubles on each use up to 16: 2, 4, 8, 16, then it stays at
    /// 16.
    /// </summary>
    public const int boostPriceIncreaseFactor = 2;
    public const int maxBoostUsePrice = 16;
    public const int boostStaringPrice = 2;
    public const int boostCooldown = 10;
    #endregion

    #region Fields
    static public int boostUsePrice = boostStaringPrice;
    /// <summary>
    /// Seconds still to wait; any value above zero blocks OnClick.
    /// </summary>
    static public float boostCooldownLeft;

    public UISprite progressBar;

    public UISprite buyPowerupIcon;
    public UISprite immortalityIcon;
    public UISprite slowMotionIcon;
    public UISprite doubleDamageIcon;
    public UISprite unlimitedAmmoIcon;
    public UISprite cooldownIcon;

    public GameObject powerupPopup;

    private PowerupItem powerup;
    private bool usingBoost = false;
    #endregion

    #region MonoBehaviour
    // Use this for initialization
    private void Start()
    {
        EnableBuyIcon();
        usingBoost = false;
        // A cooldown left over from an earlier button instance keeps running down here.
        if (boostCooldownLeft > 0f)
        {
            InvokeRepeating("CoolingDown", 0.02f, 0.02f);
        }
    }

    private void OnDestroy()
    {
        // Only UsePowerup sets powerup, so a button that never used one has nothing to unregister.
        if (powerup != null)
        {
            EvtBase<EvtDelegate<float>>.Unregister(powerup.itemKey + "_timeUpdate", UpdateProgress);
            Evt.Unregister(powerup.itemKey + "_end", PowerupFinished);
        }
    }
    #endregion

    #region Private functions
    private void UpdateProgress(float timeElapsed)
    {
        // The incoming value is subtracted from 1, so 0.25 leaves the bar three quarters full.
        progressBar.fillAmount = 1f - timeElapsed;
    }

    private void PowerupFinished()
    {
        EvtBase<EvtDelegate<float>>.Unregister(powerup.itemKey + "_timeUpdate", UpdateProgress);
        Evt.Unregister(powerup.itemKey + "_end", PowerupFinished);

        EnableBuyIcon();
        usingBoost = false;
        // The cooldown only starts counting here, after the powerup ends; UsePowerup just sets the
        // value, and usingBoost blocks clicks while the boost runs.
        boostCooldownLeft = boostCooldown;
        InvokeRepeating("CoolingDown", 0.02f, 0.02f);
    }

    private void CoolingDown()
    {
        if (gameObject == null)
        {
            CancelInvoke("CoolingDown");
            return;
        }

        if (boostCooldownLeft <= 0f)
        {
            cooldownIcon.fillAmount = 1f;
            CancelInvoke("CoolingDown");
        }
        else
        {
            boostCooldownLeft -= Time.deltaTime;
            // With boostCooldown 10 and 7.5 seconds left, the fill is (10 - 7.5) / 10 = 0.25,
            // rising to 1 as the time runs out.
            cooldownIcon.fillAmount = (boostCooldown - boostCooldownLeft) / boostCooldown;
        }
    }
    #endregion

    #region Public functions
    private void OnClick()
    {
        if (!usingBoost && boostCooldownLeft <= 0f)
        {
            Evt.Dispatch("BoostSelectionButtonClicked");
            powerupPopup.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The two registrations at the end pair with the unregistering in PowerupFinished and
    /// OnDestroy, which build the same keys from powerup.itemKey.
    /// </summary>
    public void UsePowerup(GearItem powerup)
    {
        PowerupItem pu = powerup as PowerupItem;
        NGUITools.PlaySound(pu.powerupSound);

        EquipmentManager.Instance.UseInventoryItem(powerup);
        Evt<GearItem>.Dispatch("activateBonus", powerup);
        Evt.Dispatch("BoostButtonClicked");

        this.powerup = powerup as PowerupItem;
        this.usingBoost = true;
        EnablePowerupIcon(powerup.itemKey);
        boostCooldownLeft = boostCooldown;
        cooldownIcon.fillAmount = 0f;
        boostUsePrice = Mathf.Min(boostUsePrice * boostPriceIncreaseFactor, maxBoostUsePrice);

        EvtBase<EvtDelegate<float>>.Register(powerup.itemKey + "_timeUpdate", UpdateProgress);
        Evt.Register(powerup.itemKey + "_end", PowerupFinished);
    }

    private void EnableBuyIcon()
    {
        if (this == null) return;
        progressBar.gameObject.SetActive(false);

        // Uses the component's enabled flag: when it is enabled the buy icon shows and the four
        // powerup icons hide, and when it is disabled the reverse happens.
        buyPowerupIcon.gameObject.SetActive(enabled);
        immortalityIcon.gameObject.SetActive(!enabled);
        slowMotionIcon.gameObject.SetActive(!enabled);
        doubleDamageIcon.gameObject.SetActive(!enabled);
        unlimitedAmmoIcon.gameObject.SetActive(!enabled);
    }

    private void EnablePowerupIcon(string key)
    {
        progressBar.gameObject.SetActive(true);

        buyPowerupIcon.gameObject.SetActive(false);
        immortalityIcon.gameObject.SetActive(false);
        slowMotionIcon.gameObject.SetActive(false);
        doubleDamageIcon.gameObject.SetActive(false);
        unlimitedAmmoIcon.gameObject.SetActive(false);

        // A key that matches none of these leaves all four powerup icons hidden, with only the
        // progress bar showing.
        if (key == "slowMotion")
        {
            slowMotionIcon.gameObject.SetActive(true);
        }
        else if (key == "die_hard")
        {
            immortalityIcon.gameObject.SetActive(true);
        }
        else if (key == "awesome_ammo")
        {
            doubleDamageIcon.gameObject.SetActive(true);
        }
        else if (key == "mega_clip")
        {
            unlimitedAmmoIcon.gameObject.SetActive(true);
        }
    }
	#endregion
}
