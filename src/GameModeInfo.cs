/*
 * Fills a confirmation popup describing a challenge mission type: it shows one of four mode icons,
 * sets the localized title, message and difficulty label, and lights a number of coin objects.
 * Title and message go through SetTitle and SetMessage inherited from ConfirmMonit.
 */
using UnityEngine;

public class GameModeInfo : ConfirmMonit {

    [SerializeField]
    private UILabel _DifficultyLabel;
    [SerializeField]
    private UITexture _BossIcon;
    [SerializeField]
    private UITexture _SniperIcon;
    [SerializeField]
    private UITexture _SpecOpIcon;
    [SerializeField]
    private UITexture _SurvivalIcon;
    [SerializeField]
    private GameObject[] _Coins;

    public void SetGameModeInfo(ChallengeMission.Type type)
    {
        // All four icons are hidden first so that only the one chosen by the switch stays visible
        // when the popup is reused for another mode.
        _BossIcon.gameObject.SetActive(false);
        _SniperIcon.gameObject.SetActive(false);
        _SpecOpIcon.gameObject.SetActive(false);
        _SurvivalIcon.gameObject.SetActive(false);

        switch (type)
        {
            case ChallengeMission.Type.survival:
                _SurvivalIcon.gameObject.SetActive(true);
                SetMessage(Localization.Get("survivalInfoMessage"));
                SetTitle(Localization.Get("survivalInfoTitle"));
                _DifficultyLabel.text = Localization.Get("diffIncreasing");
                SetCoins(3);
                break;
            case ChallengeMission.Type.specOp:
                _SpecOpIcon.gameObject.SetActive(true);
                SetMessage(Localization.Get("specInfoMessage"));
                SetTitle(Localization.Get("specInfoTitle"));
                _DifficultyLabel.text = Localization.Get("diffMedium");
                SetCoins(4);
                break;
            case ChallengeMission.Type.boss:
                _BossIcon.gameObject.SetActive(true);
                SetMessage(Localization.Get("bossInfoMessage"));
                SetTitle(Localization.Get("bossInfoTitle"));
                _DifficultyLabel.text = Localization.Get("diffHard");
                SetCoins(5);
                break;
            case ChallengeMission.Type.sniper:
                _SniperIcon.gameObject.SetActive(true);
                SetMessage(Localization.Get("sniperInfoMessage"));
                SetTitle(Localization.Get("sniperInfoTitle"));
                _DifficultyLabel.text = Localization.Get("diffEasy");
                SetCoins(3);
                break;
            default:
                // Any type without a case, such as weaponTrial, throws here after all four icons
                // have already been hidden.
                throw new System.ArgumentOutOfRangeException("type", type, null);
        }
    }

    /// <summary>
    /// Activates the first howMany coins and deactivates the rest; with five coins and howMany 3,
    /// indices 0 to 2 show and 3 to 4 hide. A count at or above the array length shows all, and 0
    /// or less hides all.
    /// </summary>
    public void SetCoins(int howMany)
    {
        for (var i = 0; i < _Coins.Length; i++)
        {
            var coin = _Coins[i];
            coin.SetActive(i<howMany);
        }
    }
}
