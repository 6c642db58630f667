using UnityEngine;

public class FacebookShareScore:MonoBehaviour
{
	[SerializeField]
	private UIButtonDelegate shareButton;

	private void Awake()
	{
		shareButton.onClickHandler = () => 
		{			
			// Any mission type other than high score is reported as a stopwatch run with the
			// "time" label.
			var type = ShootingRangeMissionBehaviour.LastStartedMission.type == ShootingRangeMissionBehaviour.Type.highScore ? ShootingRangeMissionBehaviour.Type.highScore : ShootingRangeMissionBehaviour.Type.stopwatch;
			FacebookManager.Instance.ShareScore(null, ShootingRangeLeaderboardView.LastLocalUserPlace.ToString(), type == ShootingRangeMissionBehaviour.Type.highScore ?	"score" : "time", ShootingRangeLeaderboardView.LastLocalUserScore);
		};
	}
}
