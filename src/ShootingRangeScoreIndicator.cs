/*
 * Shows each shooting-range target hit as an animated score, listening for TARGET_SHOT only
 * between its enable and disable events. Scores that arrive while an animation is playing are
 * queued, and the animation-finished callback shows them in order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShootingRangeScoreIndicator : MonoBehaviour
{

	public const string enableEvent = "ShootingRangeScoreIndicator.enable";
	public const string disableEvent = "ShootingRangeScoreIndicator.disable";

	public UILabel scoreLabel;
	public UILabel scoreOutlineLabel;

	Animator animator;
	bool animationInProgress = false;

	// Hashed params
	readonly int hitAnimHash = Animator.StringToHash("Hit");
	readonly int missAnimHash = Animator.StringToHash("Miss");

	/// <summary>
	/// Holds scores that arrived mid-animation, oldest first, drained one per finished animation.
	/// </summary>
	Queue<int> queuedScores = new Queue<int>();

	void Awake () {
		animator = GetComponent<Animator>();
		EvtBase<EvtDelegate>.Register(enableEvent, OnEnableEvent);
		EvtBase<EvtDelegate>.Register(disableEvent, OnDisableEvent);
	}

	void OnDestroy () {
		EvtBase<EvtDelegate>.Unregister(enableEvent, OnEnableEvent);
		EvtBase<EvtDelegate>.Unregister(disableEvent, OnDisableEvent);
		EvtBase<EvtDelegate<float, GameObject, string>>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetHit);
	}

	void OnEnableEvent(){
		EvtBase<EvtDelegate<float, GameObject, string>>.Register("AbstractTargetBoard.TARGET_SHOT", OnTargetHit);
	}

	void OnDisableEvent(){
		EvtBase<EvtDelegate<float, GameObject, string>>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetHit);
	}

	void OnTargetHit (float score, GameObject target, string shooterID) {
		// Scores are floored, so 7.9 shows as +7, and 0.5 becomes 0 and shows as a miss.
		Show(Mathf.FloorToInt(score));
	}

	void Show (int score) {
		if(!animationInProgress){
			animationInProgress = true;

			string labelText;
			// A score of zero or below triggers the Miss animation and text.
			if(score > 0){
				animator.SetTrigger(hitAnimHash);
				labelText = "+" + score;
				scoreOutlineLabel.text = labelText;
				scoreLabel.text = labelText;
			}
			else{
				animator.SetTrigger(missAnimHash);
				labelText = "miss!";
				scoreOutlineLabel.text = labelText;
				scoreLabel.text = labelText;
			}
		}
		else{
			queuedScores.Enqueue(score);
		}
	}

	public void OnShowAnimationFinished () {
		animationInProgress = false;
		// Only one queued score is shown per finish; the next one waits for that animation's own
		// finish call.
		if(queuedScores.Count > 0){
			int score = queuedScores.Dequeue();
			Show(score);
		}
	}
}
