/*
 * Each frame, writes a breakdown of collected coins from ScoreManager into the UIText: S for the
 * remainder, E for enemies, H for hostages.
 */
using UnityEngine;

public class CoinsCollecteDDebugListener : MonoBehaviour 
{

	UIText text;

	void Start() 
	{
		text = GetComponent<UIText>();
	}
	
	// Update is called once per frame
	void Update() 
	{
		if (text && ScoreManager.Instance) 
		{
			int hostages = ScoreManager.Instance.CoinsCollectedHostages;
			int enemies = ScoreManager.Instance.CoinsCollectedEnemies;
			int total = ScoreManager.Instance.CoinsCollected;
			// Survival is not stored but derived: 50 total, 20 from enemies and 5 from hostages
			// gives S:25.
			int survival = total - enemies - hostages;

			text.text = "S:" + survival.ToString() + "  E:" + enemies.ToString() + "  H:" + hostages.ToString();
		}
	}
}
