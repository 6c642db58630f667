/*
 * Shows a mission's energy cost as up to three icons, lit from the third one backwards. A cost of
 * 0 or less hides all icons, 1 shows only the third, 2 shows the second and third, and 3 or more
 * shows all three, so costs above 3 look the same as 3.
 */
using UnityEngine;
using UnityHelpers;

public class MissionEnergyDisplay : MonoBehaviour {
	[SerializeField]
	private GameObject firstEnergy;
	[SerializeField]
	private GameObject secondEnergy;
	[SerializeField]
	private GameObject thirdEnergy;

	public void SetEnergy(ChallengeMission mission) {
		if (mission.energyRequired <= 0) {
			firstEnergy.gameObject.SetActive(false);
			secondEnergy.gameObject.SetActive(false);
			thirdEnergy.gameObject.SetActive(false);
		}
		else if (mission.energyRequired == 1) {
			firstEnergy.gameObject.SetActive(false);
			secondEnergy.gameObject.SetActive(false);
			thirdEnergy.gameObject.SetActive(true);
		}
		else if (mission.energyRequired == 2) {
			firstEnergy.gameObject.SetActive(false);
			secondEnergy.gameObject.SetActive(true);
			thirdEnergy.gameObject.SetActive(true);
		}
		else {
			firstEnergy.gameObject.SetActive(true);
			secondEnergy.gameObject.SetActive(true);
			thirdEnergy.gameObject.SetActive(true);
		}
	}
}
