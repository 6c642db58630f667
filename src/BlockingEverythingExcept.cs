/*
 * Covers the screen with the blocker and puts a clickable area over one target's BoxCollider (on
 * the target or a child), so only that target can be clicked. The click handler runs the optional
 * action, sends OnClick to the target, then hides every child through HideAll.
 */
using UnityEngine;
using UnityHelpers;
using System;
using Action = System.Action;

public class BlockingEverythingExcept : UnityHelpers.MonoSingleton<BlockingEverythingExcept> {
	public GameObject blocker;
	public BoxCollider clicker;
	public UIWidget clickerWidget;

	public void BlockExcept(GameObject target, Action onClickAction = null) {
		gameObject.SetActive (true);
		blocker.SetActive (true);
		clicker.gameObject.SetActive (true);
		var targetBox = target.GetComponentOnSelfOrInChilds<BoxCollider> ();
		// Size is the collider size times its parent's local scale, e.g. size 100×40 under scale 2
		// gives a 200×80 widget; the int casts truncate fractions.
		clickerWidget.SetDimensions ((int)(targetBox.transform.parent.localScale.x*targetBox.size.x),(int)(targetBox.transform.parent.localScale.y*targetBox.size.y));
		clicker.transform.position = targetBox.transform.position;
		clicker.transform.localPosition = clicker.transform.localPosition + new Vector3 (targetBox.center.x * targetBox.transform.parent.localScale.x, targetBox.center.y * targetBox.transform.parent.localScale.y, targetBox.center.z * targetBox.transform.parent.localScale.z);
		clicker.gameObject.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
			if (onClickAction!=null) onClickAction.Invoke();
			target.SendMessage("OnClick");
			HideAll();
		};
	}

	public void HideAll() {
		foreach(Transform child in gameObject.transform) {
			child.gameObject.SetActive(false);
		}
	}
}
