/*
 * An enemy command that finishes after a named event has fired eventCount times. StartCommand
 * resets the counter and subscribes. Each event adds one, and reaching the count unsubscribes and
 * sets isDone.
 */
using UnityEngine;
using System;

[Serializable]
public class EnemyCommandWaitForEvent : EnemyCommand {

	public string eventName = string.Empty;
	public int eventCount = 1;
	private int eventCounter = 0;

	public EnemyCommandWaitForEvent()
	{

	}

	public static string CommandName()
	{
		return "WaitForEvent";
	}

	public override bool cloneable
	{
		get { return true; }
	}

	/// <summary>
	/// Copies the configured name and count; the running counter is not copied, because
	/// StartCommand resets it.
	/// </summary>
	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWaitForEvent).clone = true;
		(other as EnemyCommandWaitForEvent).eventCount = eventCount;
		(other as EnemyCommandWaitForEvent).eventName = eventName;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);
		eventCounter = 0;
		EvtBase<EvtDelegate>.Register(eventName, HandleEvent);
	}

	private void HandleEvent()
	{
		eventCounter ++;
		// With eventCount 0 or 1, the first event completes the command.
		if (eventCounter >= eventCount) {
			EvtBase<EvtDelegate>.Unregister(eventName, HandleEvent);
			isDone = true;
		}
	}

	public override void FixedUpdate() {

	}

	protected void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister(eventName, HandleEvent);
	}
}
