/*
 * Keeps its object alive across scene loads, sets the target frame rate to 30, and polls the daily
 * challenge every half second for as long as the object exists.
 */
using UnityEngine;
using System.Collections;

public class PersistentObject : MonoBehaviour
{
	/// <summary>
	/// A single wait object is reused by the loop instead of a new one being allocated on each
	/// pass.
	/// </summary>
	WaitForSeconds _dailyChallengeUpdateFrequency = new WaitForSeconds(0.5f);

    void Awake() {
        DontDestroyOnLoad(gameObject);
		Application.targetFrameRate = 30;
    }

	public void Start(){
		StartCoroutine(UpdateDailyChallenge());
	}

	private IEnumerator UpdateDailyChallenge(){
		while(true){
			DailyChallengeController.Update();
			yield return _dailyChallengeUpdateFrequency;
		}
	}


}
