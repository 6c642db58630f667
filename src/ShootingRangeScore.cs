using UnityEngine;

/// <summary>
/// Points of the running shooting range mission: from "ShootingRangeScore.enable" on, every target
/// board shot adds its points (AbstractTargetBoard.TARGET_SHOT). It sits in the mission scene.
/// </summary>
public class ShootingRangeScore : MonoBehaviour
{
	public const string enableEvent = "ShootingRangeScore.enable";

	public static ShootingRangeScore ActiveInstance { get; private set; }

	public float Score { get; private set; }

	private void Awake()
	{
		ActiveInstance = this;
		EvtBase<EvtDelegate>.Register(enableEvent, OnEnableEvent);
	}

	private void OnDestroy()
	{
		if (ActiveInstance == this)
		{
			ActiveInstance = null;
		}
		EvtBase<EvtDelegate>.Unregister(enableEvent, OnEnableEvent);
		EvtBase<EvtDelegate<float, GameObject, string>>.Unregister(AbstractTargetBoard.Events.TARGET_SHOT, OnTargetShot);
	}

	/// <summary>
	/// Starts a new count from zero.
	/// </summary>
	private void OnEnableEvent()
	{
		Score = 0f;
		// Evt never holds the same listener twice, so a repeated enable registers once.
		EvtBase<EvtDelegate<float, GameObject, string>>.Register(AbstractTargetBoard.Events.TARGET_SHOT, OnTargetShot);
	}

	private void OnTargetShot(float points, GameObject target, string shooterID)
	{
		if (points > 0f)
		{
			Score += points;
		}
	}
}
