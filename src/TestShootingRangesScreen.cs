/*
 * On start, creates one TestShootingRangeButton from the template for each shooting-range mission
 * in PersistentAssets. Each copy is placed under content with a reset transform, given its range
 * and activated; the grid then lays them all out.
 */
using UnityEngine;
using UnityHelpers;

public class TestShootingRangesScreen : MonoBehaviour 
{
	public GameObject shootingRangeButton;
	public Transform content;
	public UIGrid grid;
	public UIScrollView scrollview;

	// Use this for initialization
	void Start () 
	{
		var testRanges = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.ShootingRangeMissions;
		for(var i = 0; i < testRanges.Count; i++)
		{
			TestShootingRangeButton buttonInstance = GameObject.Instantiate(shootingRangeButton).GetComponent<TestShootingRangeButton>();
			
			// Setting parent keeps the world pose, so the local position, rotation and scale are
			// reset right after it.
			buttonInstance.transform.parent = content;
			buttonInstance.transform.localPosition = Vector3.zero;
			buttonInstance.transform.localRotation = Quaternion.identity;
			buttonInstance.transform.localScale = Vector3.one;
			
			buttonInstance.ShootingRange = testRanges[i];
			
			// The copy is activated only after its range is set.
			buttonInstance.gameObject.SetActive(true);
		}
		
		// Called once after all buttons exist so the grid places them together.
		grid.Reposition();
	}
}
