/*
 * Global balance table built on Balance, holding spawn-timing, speed, unit-limit and module-range
 * curves with def_ fallbacks, plus per-headshot score multiplier increases.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BalanceGlobal : Balance
{
    #region Fields and Properties

    [SerializeField]
    public List<BalanceProperty> prop_spawnTimeModifier;

    [SerializeField]
    public List<BalanceProperty> prop_majorSpeedMultiplier;

    [SerializeField]
    public List<BalanceProperty> prop_maxUnitsLimit;

    [SerializeField]
    public List<BalanceProperty> prop_moduleRanges;

    public float def_majorSpeedMultiplier = 1;
    public float def_maxUnitsLimit = 4;

    [SerializeField]
    public List<int> scoreMultiplierIncreaseForHeadshots = new List<int>();

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns each module-range step's _from in list order, ignoring _value. Returns null when the
    /// list is missing or empty, so callers must check.
    /// </summary>
    public int[] GetModuleRanges() {
        if(prop_moduleRanges == null || prop_moduleRanges.Count == 0) {
            return null;
        }
        int[] ret = new int[prop_moduleRanges.Count];
        for(int i = 0; i < prop_moduleRanges.Count; i++) {
            ret[i] = prop_moduleRanges[i]._from;
        }
        return ret;
    }

    #endregion
}
