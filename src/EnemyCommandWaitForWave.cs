/*
 * An enemy command that finishes after "EndWaveEvent" has fired waitForAsManyWavesAs times.
 * StartCommand resets the counter and subscribes, and the handler unsubscribes and sets isDone
 * once the count is reached.
 */
using UnityEngine;
using System;

[Serializable]
public class EnemyCommandWaitForWave : EnemyCommand {

	public int waitForAsManyWavesAs = 1;

	private int wavesCounter = 0;

	public EnemyCommandWaitForWave()
	{
		
	}

	public static string CommandName()
	{
		return "WaitForWave";
	}

	public override bool cloneable
	{
		get { return true; }
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWaitForWave).clone = true;
		(other as EnemyCommandWaitForWave).waitForAsManyWavesAs = waitForAsManyWavesAs;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);
		wavesCounter = 0;
		EvtBase<EvtDelegate>.Register("EndWaveEvent", HandleEndWaveEvent);
	}

	private void HandleEndWaveEvent()
	{
		wavesCounter ++;
		// With waitForAsManyWavesAs = 2, the first wave end leaves wavesCounter at 1 and the
		// second completes the command; a value of 0 or less completes it on the first.
		if (wavesCounter >= waitForAsManyWavesAs) {
			EvtBase<EvtDelegate>.Unregister("EndWaveEvent", HandleEndWaveEvent);
			isDone = true;
		}
	}

	public override void FixedUpdate() {

	}

	protected void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister("EndWaveEvent", HandleEndWaveEvent);
	}
}
