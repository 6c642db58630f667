/*
 * Switches the HUD into duel mode by hiding the pause control and health bar and showing the score
 * display, which it returns as an IPvPScore for callers to update.
 */
using UnityEngine;

public class GameHud : MonoBehaviour
{
	[SerializeField] GameObject _Pause;
	[SerializeField] GameObject _Healthbar;
	[SerializeField] PvPDuelScoreDisplay _PvPDuelScoreDisplay;

	public void Awake()
	{
	}

	public IPvPScore LoadPvPDuelScoreDisplay()
	{
		_Pause.SetActive(false);
		_Healthbar.SetActive(false);
		_PvPDuelScoreDisplay.gameObject.SetActive(true);
		return _PvPDuelScoreDisplay;
	}
}
