/*
 * One entry in the shooting-range playtest list; assigning ShootingRange labels it with the scene
 * and checkpoint names and sets the play button to start that playtest.
 */
using UnityEngine;

public class TestShootingRangeButton : MonoBehaviour 
{
	public UILabel missionName;
	public UIButtonDelegate playButton;
	private ShootingRangeMissionScene shootingRange;

	public ShootingRangeMissionScene ShootingRange
	{
		set
		{
			shootingRange = value;
			missionName.text = shootingRange.sceneName + " " + shootingRange.checkpointName;
			// The handler is replaced on each assignment and reads the field when clicked, so the
			// most recently assigned range is the one started.
			playButton.onClickHandler = (() =>
			{
				PlayShootingRangeScreen.StartPlaytest(shootingRange);
			});
		}
	}
}
