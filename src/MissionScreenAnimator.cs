/*
 * Start and Update are empty, so attaching this adds no behavior.
 */
using UnityEngine;

public class MissionScreenAnimator : MonoBehaviour 
{
	void Start () {
		
	}
	
	void Update () {
		
	}
}
