/*
 * Shows a speech bubble prefab above the target, turned toward the camera, and ends after duration
 * seconds. StartCommand creates the bubble and starts two timed sequences on it: one calls Hide
 * shortly before the end, the other calls Finish, which sets isDone and destroys the bubble. While
 * the command runs, FixedUpdate moves the bubble with the enemy and hides it if the enemy dies.
 * With waitToHide off the command is done at once, and components added to the bubble keep it
 * following instead.
 */
using System;
using UnityEngine;

/// <summary>
/// Shows a speech bubble on an enemy for a given duration
/// </summary>
[Serializable]
public class EnemyCommandShowSpeechBubble : EnemyCommand
{
	/// <summary>
	/// Hide fires this many seconds before Finish, so with duration 1 the bubble is hidden at 0.8 s
	/// and destroyed at 1 s.
	/// </summary>
	const float hideDuration = 0.2f;

	public float duration = 1f;
	public string text;
	public int width;
	public int height;
	public int maxFontSize = 100;
	public Vector3 positionOffset = new Vector3(0f, 1.75f, 0f);
	public Vector3 pointerOffset;
	public bool updateRotation;
	public bool waitToHide = true;
	public GameObject bubblePrefab;

	SpeechBubble bubbleInstance;

	public EnemyCommandShowSpeechBubble()
	{
	}

	public override bool cloneable
	{
		get { return true; }
	}

	public static string CommandName()
	{
		return "ShowSpeechBubble";
	}

	/// <summary>
	/// Every configurable field is copied, but bubbleInstance is not, so each clone creates its own
	/// bubble when it starts.
	/// </summary>
	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandShowSpeechBubble).clone = true;
		(other as EnemyCommandShowSpeechBubble).duration = duration; 
		(other as EnemyCommandShowSpeechBubble).text = text; 
		(other as EnemyCommandShowSpeechBubble).width = width; 
		(other as EnemyCommandShowSpeechBubble).height = height; 
		(other as EnemyCommandShowSpeechBubble).maxFontSize = maxFontSize; 
		(other as EnemyCommandShowSpeechBubble).positionOffset = positionOffset; 
		(other as EnemyCommandShowSpeechBubble).pointerOffset = pointerOffset; 
		(other as EnemyCommandShowSpeechBubble).updateRotation = updateRotation; 
		(other as EnemyCommandShowSpeechBubble).waitToHide = waitToHide; 
		(other as EnemyCommandShowSpeechBubble).bubblePrefab = bubblePrefab; 
		return other;
	}

	public override void StartCommand (Enemy enemy)
	{
		base.StartCommand (enemy);

		var bubble = GameObject.Instantiate (bubblePrefab);
		bubbleInstance = bubble.GetComponent<SpeechBubble> ();

		if (bubbleInstance != null) {
			//Create the behaviour
			bubbleInstance.transform.parent = target.transform;
			// Parenting to the target first turns positionOffset into a position relative to the
			// target's transform, and unparenting right after leaves the bubble at that world spot
			// without following the target afterwards.
			bubbleInstance.transform.localPosition = positionOffset;
			bubbleInstance.transform.parent = null;

			// The bubble's forward is the negated camera forward with its vertical part removed,
			// so it faces the camera and stays upright whatever the camera pitch.
			Vector3 cameraForward = -UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.CameraZoomController.transform.forward;
			cameraForward.y = 0;
			bubbleInstance.transform.forward = cameraForward;

			// text is used as a localization key, and the shown string comes from
			// Localization.Get.
			bubbleInstance.Text = Localization.Get (text);
			bubbleInstance.Width = width;
			bubbleInstance.Height = height;
			bubbleInstance.FontSize = maxFontSize;

			bubbleInstance.PointerOffset = pointerOffset;
			bubbleInstance.enemy = target;
			bubbleInstance.Show (true);

			// Both sequences run on the bubble's GameObject and are timed from this point, so the
			// hide happens hideDuration seconds before the destruction.
			var hideSequence = new UnityHelpers.Sequence (
				                new UnityHelpers.DelayTime (duration - EnemyCommandShowSpeechBubble.hideDuration),
				                new UnityHelpers.Call (Hide)
			                );
			hideSequence.Start (bubbleInstance.gameObject);

			var finishSequence = new UnityHelpers.Sequence (
				new UnityHelpers.DelayTime (duration),
				new UnityHelpers.Call (Finish)
			);
			finishSequence.Start (bubbleInstance.gameObject);

			// With waitToHide off the command reports done immediately, and FollowGameObject, plus
			// LookAt when updateRotation is set, keep the bubble positioned after the command is
			// done.
			if (!waitToHide) {
				isDone = true;

				var follow = bubbleInstance.gameObject.AddComponent<FollowGameObject> ();
				follow.offset = positionOffset;
				follow.target = target.transform;

				if (updateRotation) {
					var lookAt = bubbleInstance.gameObject.AddComponent<LookAt> ();
					lookAt.target = UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.CameraZoomController.transform;
				}
			}
		} else {
			// If the prefab has no SpeechBubble, the command finishes at once and nothing is
			// configured.
			isDone = true;
		}
	}

	public override float EstimateDuration (Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		estimatedDuration = duration;
		return duration;
	}

	public override void FixedUpdate ()
	{
		// A dead target only hides the bubble, and the finish sequence still destroys it later.
		if (!target.alive) {
			Hide ();
		} else if (bubbleInstance != null) {
			//Update the bubble position
			bubbleInstance.transform.position = target.transform.position + positionOffset;

			// The position here adds positionOffset in world space, unlike the target-relative
			// offset used at creation. Rotation is refreshed only with updateRotation; otherwise
			// the facing set in StartCommand stays.
			if (updateRotation) {
				Vector3 cameraForward = -UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.CameraZoomController.transform.forward;
				cameraForward.y = 0;
				bubbleInstance.transform.forward = cameraForward;
			}
		}
	}

	public void Hide()
	{
		//Hide the bubble
		if (bubbleInstance != null) {
			bubbleInstance.Show (false);
		}
	}

	/// <summary>
	/// Called by the finish sequence after duration seconds.
	/// </summary>
	public void Finish()
	{
		isDone = true;

		//Destroy the bubble
		if (bubbleInstance != null) {
			GameObject.Destroy (bubbleInstance.gameObject);
		}
	}
}
