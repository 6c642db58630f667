using UnityEngine;

public class FacebookShareScore:MonoBehaviour
{
	[SerializeField]
	private UIButtonDelegate shareButton;

	private void Awake()
	{
		shareButton.onClickHandler = () => 
		{			
			// Any mission type other than survival is reported as a speed run with the "time"
			// label.
			var type = ShootingRangeMissionBehaviour.LastStartedMission.type == ShootingRangeMissionTemplate.MissionType.survival ? ShootingRangeMissionTemplate.MissionType.survival : ShootingRangeMissionTemplate.MissionType.speedRun;
			FacebookManager.Instance.ShareScore(null, ShootingRangeLeaderboardView.LastLocalUserPlace.ToString(), ShootingRangeLeaderboardView.LastLocalUserScore, type == ShootingRangeMissionTemplate.MissionType.survival ?	"score" : "time");
		};
	}
}
