/*
 * Scores a hit on an animated target board, then lowers it so it cannot score again until shown
 * anew. Scoring matches the struck collider against the configured list. The matched entry's time
 * change is applied to the active mission timer, the hit point is stored as board-relative
 * coordinates, a pooled decal is attached, and the target-shot event is dispatched.
 * CleanTargetBoard returns the decals gathered since the last clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class AnimatedTargetBoard : AbstractTargetBoard
{
	[Serializable]
	public class TargetBoardCollider
	{
		public Collider collider;

		public float score;

		public float timeModification;
	}

	public bool showOnStart;

	public Animator animator;

	public List<TargetBoardCollider> colliders;

	public Transform bottomLeftCorner;

	public Transform topRightCorner;

	private readonly int showAnimHash = Animator.StringToHash("Show");

	private bool takenDown;

	private List<Transform> decalTransforms = new List<Transform>();

	public bool CanShootDown
	{
		get;
		private set;
	}

	public TargetPracticeHit hit
	{
		get;
		private set;
	}

	public float MaxScore
	{
		get
		{
			// Enumerable.Max throws when colliders is empty, so at least one entry is needed.
			return colliders.Max((TargetBoardCollider x) => x.score);
		}
	}

	private void Start()
	{
		takenDown = false;
		Show(showOnStart);
	}

	public void Show(bool show = true)
	{
		animator.SetBool(showAnimHash, show);
		CanShootDown = show;
	}

	public override void MakeHit(float damage, Ray ray, Collider collider, Vector3 hitPosition, string shooterID)
	{
		float hitScore = 0f;
		float timeModification = 0f;

		if (CanShootDown)
		{
			// A collider not in the list still takes the board down, scoring 0 with no time
			// change.
			TargetBoardCollider targetBoardCollider = colliders.FirstOrDefault((TargetBoardCollider x) => x.collider == collider);
			if (targetBoardCollider != null)
			{
				hitScore = targetBoardCollider.score;
				timeModification = targetBoardCollider.timeModification;
			}
			takenDown = true;
			Show(false);
			if (!Mathf.Approximately(timeModification, 0f))
			{
				MissionTimer.ActiveInstance.Time += timeModification;
			}
			hit = new TargetPracticeHit
			{
				hitPosition = hitPositionToLocalRelativeCoords(hitPosition),
				score = hitScore
			};

			// Decals are parented to the board and tracked until CleanTargetBoard releases them
			// back to the pool location.
			decalTransforms.Add(UnityHelpers.MonoSingleton<DynamicDecalPool>.instance.ShowDecal(hitPosition, gameObject.transform));

			Evt<float, GameObject, string>.Dispatch("AbstractTargetBoard.TARGET_SHOT", hitScore, base.gameObject, shooterID);
		}
	}

	public void CleanTargetBoard()
	{
		foreach (Transform decalTransform in decalTransforms)
		{
			decalTransform.parent = null;
			decalTransform.position = UnityHelpers.MonoSingleton<DynamicDecalPool>.instance.instantiateLocation;
		}
		decalTransforms.Clear();
	}

	private Vector2 hitPositionToLocalRelativeCoords(Vector3 hitPosition)
	{
		// Without both corner markers a random point is returned, with x in 0.25–0.75 and y in
		// 0.3–0.95.
		if (bottomLeftCorner == null || topRightCorner == null)
		{
			return new Vector2(UnityEngine.Random.Range(0.25f, 0.75f), UnityEngine.Random.Range(0.3f, 0.95f));
		}
		Vector3 bottomLeft = base.transform.InverseTransformPoint(bottomLeftCorner.position);
		Vector3 topRight = base.transform.InverseTransformPoint(topRightCorner.position);

		Vector2 localHit = base.transform.InverseTransformPoint(hitPosition);

		float y = bottomLeft.y;
		float y2 = topRight.y;
		float x = bottomLeft.x;
		float x2 = topRight.x;
		// InverseLerp clamps to 0..1; for example, corners at local x -1 and 1 with a hit at 0.5
		// give x 0.75.
		return new Vector2(Mathf.InverseLerp(x, x2, localHit.x), Mathf.InverseLerp(y, y2, localHit.y));
	}
}
