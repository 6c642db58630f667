/*
 * Shows duel scores as text in a label, cleared on Awake and rebuilt from a name-to-score
 * dictionary with one "name: score" line per entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class PvPDuelScoreDisplay : MonoBehaviour, IPvPScore
{
	[SerializeField] UILabel _displayLabel;

	public void Awake()
	{
		_displayLabel.text = string.Empty;
	}

	public void SetScore(Dictionary<string, float> scores)
	{
		_displayLabel.text = string.Empty;
		foreach (var score in scores)
		{
			_displayLabel.text += score.Key + ": " + score.Value + "\n";
		}
	}
}
