/*
 * Runs a PvP duel over a shared set of targets. The activation event enables the object, and each
 * target-shot event adds points through the base class. The mission finishes once the count of
 * shot events reaches the number of targets.
 */
using UnityEngine;

public class PvPCommonTargetsDuel : PvPMissionWithTargets
{
	public const string ACTIVATE_PVP_COMMON_TARGETS_DUEL = "PvPCommonTargetsDuel.Activate";

	private int _numTargetsShot;

	public override void InitializeBehaviour()
	{
		base.InitializeBehaviour();
		Evt.Register("PvPCommonTargetsDuel.Activate", OnInitialize);
	}

	public override void DestroyBehaviour()
	{
		base.DestroyBehaviour();
		Evt.Unregister("PvPCommonTargetsDuel.Activate", OnInitialize);
	}

	private void OnInitialize()
	{
		base.gameObject.SetActive(true);
	}

	private void ShowTarget(AbstractTargetBoard target)
	{
		ShowTargetFromUnderGround(target.transform, 0f, 0.3f);
	}

	protected override void OnTargetShot(float points, GameObject target, string shooterID)
	{
		base.OnTargetShot(points, target, shooterID);
		if (++_numTargetsShot >= _targets.Length)
		{
			FinishMission();
		}
	}
}
