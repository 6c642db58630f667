using UnityEngine;

/// <summary>
/// Static store of play rewards kept through PersistentData with encrypted tracking; every setter
/// writes immediately.
/// </summary>
public class PiggyBank {
    private const string PIGGY_BANK_PREFIX = "piggyBank.";

    /// <summary>
    /// The soft currency gathered key. It is in a "piggyBank" table.
    /// </summary>
    private const string SOFT_CURRENCY_GATHERED_KEY = "piggyBank.softCurrencyGathered";

    /// <summary>
    /// The hard currency gathered key. It is in a "piggyBank" table.
    /// </summary>
    private const string HARD_CURRENCY_GATHERED_KEY = "piggyBank.hardCurrencyGathered";

    /// <summary>
    /// The medkits gathered key. It is in a "piggyBank" table.
    /// </summary>
    private const string MEDKITS_GATHERED_KEY = "piggyBank.medkitsGathered";

    /// <summary>
    /// The grenades gathered key. It is in a "piggyBank" table.
    /// </summary>
    private const string GRENADES_GATHERED_KEY = "piggyBank.grenadesGathered";

    /// <summary>
    /// The adrenalines gathered key. It is in a "piggyBank" table.
    /// </summary>
    private const string ADRENALINES_GATHERED_KEY = "piggyBank.adrenalinesGathered";

    /// <summary>
    /// Gets or sets the soft currency gathered. It has inner PersistentData encrypted secure track.
    /// Setting zero resets it. Otherwise the gain is increased by a percentage and the total is capped.
    /// </summary>
    /// <value>The soft currency gathered.</value>
    public static int SoftCurrencyGathered {
        get {
            return Galnovia.PersistentData.GetInt(SOFT_CURRENCY_GATHERED_KEY, 0, Galnovia.PersistentData.StartTrackMode.encrypted);
        }

        set {
            // Zero bypasses both the bonus and the cap so that a reset always stores exactly zero.
            if (value == 0) {
                Galnovia.PersistentData.SetInt(SOFT_CURRENCY_GATHERED_KEY, value, true);
            } else {
                // The previous total is read before writing because the bonus applies only to the
                // difference, not to the whole value.
                int prev = PiggyBank.SoftCurrencyGathered;
                int delta = value - prev;
                // The stored total becomes value plus the bonus on the gain, capped. With prev
                // 100, value 150 and CoinsPercentage 0.2, delta is 50, the bonus is 10 and 160 is
                // stored unless the cap is lower. A negative delta gets a negative bonus.
                Galnovia.PersistentData.SetInt(SOFT_CURRENCY_GATHERED_KEY, Mathf.Min(prev + delta + Mathf.FloorToInt(delta * UserPreferences.CoinsPercentage), UserPreferences.MaxCoinsPiggyBank), true);
            }
        }
    }

    /// <summary>
    /// Gets or sets the hard currency gathered. It has inner PersistentData encrypted secure track.
    /// Setting zero resets it. Otherwise a random is used to decide if the capped value has to be stored.
    /// </summary>
    /// <value>The hard currency gathered.</value>
    public static int HardCurrencyGathered {
        get {
            return Galnovia.PersistentData.GetInt(HARD_CURRENCY_GATHERED_KEY, 0, Galnovia.PersistentData.StartTrackMode.encrypted);
        }

        set {
            if (value == 0) {
                Galnovia.PersistentData.SetInt(HARD_CURRENCY_GATHERED_KEY, value, true);
            } else {
                // The chance check runs on every nonzero write, so a failed roll leaves the
                // previous total unchanged and the new value is dropped, not deferred.
                if (Random.value < UserPreferences.EaglesAddChance) {
                    // Unlike soft currency, the value written is stored as given with no bonus,
                    // only capped by MaxEaglesPiggyBank.
                    Galnovia.PersistentData.SetInt(HARD_CURRENCY_GATHERED_KEY, Mathf.Min(value, UserPreferences.MaxEaglesPiggyBank), true);
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the medkits gathered. It has inner PersistentData encrypted secure track.
    /// Setting zero resets it. Otherwise a random is used to decide if the capped value has to be stored.
    /// </summary>
    /// <value>The medkits gathered.</value>
    public static int MedkitsGathered {
        get {
            return Galnovia.PersistentData.GetInt(MEDKITS_GATHERED_KEY, 0, Galnovia.PersistentData.StartTrackMode.encrypted);
        }

        set {
            if (value == 0) {
                Galnovia.PersistentData.SetInt(MEDKITS_GATHERED_KEY, value, true);
            } else {
                // Medkits, grenades and adrenalines share BoostsAddChance and MaxBoostsPiggyBank,
                // so changing either affects all three boosts.
                if (Random.value < UserPreferences.BoostsAddChance) {
                    Galnovia.PersistentData.SetInt(MEDKITS_GATHERED_KEY, Mathf.Min(value, UserPreferences.MaxBoostsPiggyBank), true);
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the grenades gathered. It has inner PersistentData encrypted secure track.
    /// Setting zero resets it. Otherwise a random is used to decide if the capped value has to be stored.
    /// </summary>
    /// <value>The grenades gathered.</value>
    public static int GrenadesGathered {
        get {
            return Galnovia.PersistentData.GetInt(GRENADES_GATHERED_KEY, 0, Galnovia.PersistentData.StartTrackMode.encrypted);
        }

        set {
            if (value == 0) {
                Galnovia.PersistentData.SetInt(GRENADES_GATHERED_KEY, value, true);
            } else {
                if (Random.value < UserPreferences.BoostsAddChance) {
                    Galnovia.PersistentData.SetInt(GRENADES_GATHERED_KEY, Mathf.Min(value, UserPreferences.MaxBoostsPiggyBank), true);
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the adrenalines gathered. It has inner PersistentData encrypted secure track.
    /// Setting zero resets it. Otherwise a random is used to decide if the capped value has to be stored.
    /// </summary>
    /// <value>The adrenalines gathered.</value>
    public static int AdrenalinesGathered {
        get {
            return Galnovia.PersistentData.GetInt(ADRENALINES_GATHERED_KEY, 0, Galnovia.PersistentData.StartTrackMode.encrypted);
        }

        set {
            if (value == 0) {
                Galnovia.PersistentData.SetInt(ADRENALINES_GATHERED_KEY, value, true);
            } else {
                if (Random.value < UserPreferences.BoostsAddChance) {
                    Galnovia.PersistentData.SetInt(ADRENALINES_GATHERED_KEY, Mathf.Min(value, UserPreferences.MaxBoostsPiggyBank), true);
                }
            }
        }
    }

    /// <summary>
    /// Resets to zero all the currency stored in the PiggyBank
    /// </summary>
    public static void EmptyPiggyBank() {
        // Each reset goes through the zero branch, so no random roll can block emptying.
        PiggyBank.SoftCurrencyGathered = 0;
        PiggyBank.HardCurrencyGathered = 0;
        PiggyBank.MedkitsGathered = 0;
        PiggyBank.GrenadesGathered = 0;
        PiggyBank.AdrenalinesGathered = 0;
    }
}
