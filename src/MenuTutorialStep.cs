/**
 * Part of the Tutorial system
 * Allows to step by step highlight
 * different parts of the UI to guide the player
 * Works with GameObjects that have BoxCollider and UI Button Delegate components
  */
using System;
using Action = System.Action;
using UnityHelpers;
using UnityEngine;


public class MenuTutorialStep : MonoBehaviour {

	/// <summary>
	/// Set by Awake, or found lazily by the Instance getter.
	/// </summary>
	static MenuTutorialStep instance;

	/// <summary>
	/// Reads the static field directly rather than through Instance, so it needs Awake or the
	/// getter to have set it first.
	/// </summary>
	public static bool StepActive {
		get {
			return instance.clicker.activeSelf;
		}
	}
	/// <summary>
	/// blocker catches clicks across the screen, hider's click runs HideAll (wired in Awake), and
	/// clicker is moved and resized over the current target.
	/// </summary>
	public GameObject blocker, hider, clicker;
	public UIWidget clickerWidget;
	public FadeWithRectHole fade;
	public Camera positioningCamera;

	public GameObject redCircle;
	public static string PRE_ON_CLICK_EVENT = "PreOnClickEvent_MenuTutorialStep";
	public static string ON_CLICK_EVENT = "OnClickEvent_MenuTutorialStep";
	public static string ON_TUTORIAL_IGNORED = "OnTutorialIgnored_MenuTutorialStep";

	/// <summary>
	/// Falls back to GameObject.Find, which only finds an active object named MenuTutorialStep; if
	/// none is found it logs an error and returns null.
	/// </summary>
	public static MenuTutorialStep Instance{
		get {
			if (instance != null)
				return instance;

			GameObject obj = GameObject.Find ("MenuTutorialStep");
			if (obj != null) {
				instance = obj.GetComponent<MenuTutorialStep> ();
				return instance;
			}

			DDebug.LogError ("No MenuTutorialStep instance available");
			return null;
		}
	}

	/// <summary>
	/// Bit flags, so values combine: addFade | dontBlock is 3.
	/// </summary>
	[Flags]
	public enum ExtraParams {
		addFade = 1,
		dontBlock = 2
	};

	/// <summary>
	/// World-space positions of the screen's bottom-left and top-right corners as seen through
	/// positioningCamera.
	/// </summary>
	Vector3 screenBottomLeft;
	Vector3 screenTopRight;

	bool screenPositionsCalculated;
	GameObject targetGameObject;

	/// <summary>
	/// Registers the instance and wires hider before switching itself off, so the step stays hidden
	/// until Lock, ShowBlocker or a Show step activates it.
	/// </summary>
	void Awake()
	{
		instance = this;
		hider.GetComponent<UIButtonDelegate> ().onClickHandler = HideAll;
		gameObject.SetActive (false);
		screenBottomLeft = Vector3.zero;
		CalculateScreenPosition ();
	}
		
	private Vector3 WorldToScreenPoint(Vector3 position) {

		Vector3 scale = transform.localScale;
		for (Transform p = transform.parent; p != null; p = p.parent) {
			scale.x *= p.localScale.x;
			scale.y *= p.localScale.y;
			scale.z *= p.localScale.z;
		}
			
		return positioningCamera.WorldToScreenPoint (position);

	}

	private Bounds BoundsToScreenCoords(Bounds bounds) {
		Vector3 center = WorldToScreenPoint (bounds.center);

		var screenBounds = new Bounds (center, Vector3.zero);

		screenBounds.SetMinMax (
			WorldToScreenPoint (bounds.min),
			WorldToScreenPoint (bounds.max)
		);

		return screenBounds;
	}
		
	/// <summary>
	/// Runs once: the flag keeps the corners from the first call, even if the screen size changes
	/// later.
	/// </summary>
	private void CalculateScreenPosition() {
		if (!screenPositionsCalculated) {
			Vector3 scale = transform.localScale;
			for (Transform p = transform.parent; p != null; p = p.parent) {
				scale.x *= p.localScale.x;
				scale.y *= p.localScale.y;
				scale.z *= p.localScale.z;
			}
				
			screenBottomLeft = positioningCamera.ScreenToWorldPoint (new Vector3 (0, 0, 0));
			screenTopRight = positioningCamera.ScreenToWorldPoint (new Vector3 (Screen.width, Screen.height, 0));
			screenPositionsCalculated = true;
		}
	}

	/// <summary>
	/// Aborts ActionManager actions targeting this object, which is the object Show passes to
	/// Delayed.Call, then deactivates each child while the root itself stays active.
	/// </summary>
	public void HideAll()
	{
		ActionManager.AbortTarget (gameObject);
		foreach(Transform child in gameObject.transform) {
			child.gameObject.SetActive(false);
		}
	}

	public void Lock()
	{
		gameObject.SetActive (true);
		blocker.SetActive(true);
	}

	/// <summary>
	/// Like Lock, but also hides the fade.
	/// </summary>
	public void ShowBlocker() {
		gameObject.SetActive (true);
		blocker.SetActive (true);
		fade.gameObject.SetActive (false);
	}

	/// <summary>
	/// A delay approximately equal to zero runs the step at once; otherwise the step is scheduled
	/// through Delayed.Call, with a default delay of 0.5.
	/// </summary>
	public void Show(GameObject target, bool block = false, float delay = 0.5f, float space = 0.05f, Action onClickAction = null)
	{
		Call.Delegate showStep = delegate() {
			targetGameObject = target;
			gameObject.SetActive (true);
			blocker.SetActive (block);
			fade.gameObject.SetActive (false);
			CalculateScreenPosition ();
			clicker.gameObject.SetActive(true);
			// The target needs a BoxCollider on itself or a child, or else a RectTransform in its
			// hierarchy. Widget size is the collider size times its parent's scale, e.g. size
			// 120×60 under scale 0.5 gives 60×30, truncated to int.
			var boxCollider = target.GetComponentOnSelfOrInChilds<BoxCollider> ();
			if (boxCollider) {
				clickerWidget.SetDimensions ((int)(boxCollider.transform.parent.localScale.x * boxCollider.size.x),(int)(boxCollider.transform.parent.localScale.y * boxCollider.size.y));
				clicker.transform.position = boxCollider.bounds.center;
			} else {
				var rect = target.GetComponentInChildren<RectTransform> ();
				clickerWidget.SetDimensions ((int)(rect.parent.localScale.x*rect.rect.size.x),(int)(rect.parent.localScale.y*rect.rect.size.y));
				clicker.transform.position = rect.position;
				clicker.transform.localPosition = clicker.transform.localPosition + new Vector3 (rect.rect.center.x * rect.parent.localScale.x, rect.rect.center.y * rect.parent.localScale.y, rect.parent.localScale.z);
			}

			// With no action, the clicker keeps whatever handler and collider an earlier call gave
			// it; with one, a SphereCollider of radius 100 is ensured so the clicker can receive
			// clicks.
			if (onClickAction != null) {
				clicker.SafeComponent<SphereCollider> ().radius = 100f;
				clicker.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					onClickAction ();
				};
			}
		};

		if (Mathf.Approximately (delay, 0f)) {
			showStep ();
		} else {
			Delayed.Call (delay, showStep, gameObject);
		}
	}

	private Vector3 FitHorizontallyWithinScreen(Vector3 objectPos, Bounds objectBounds, float edgeSpace = 0.1f) {
		if (objectPos.x + objectBounds.extents.x + edgeSpace > screenTopRight.x)
			objectPos.x = screenTopRight.x - objectBounds.extents.x - edgeSpace;
		else if (objectPos.x - objectBounds.extents.x - edgeSpace < screenBottomLeft.x)
			objectPos.x = screenBottomLeft.x + objectBounds.extents.x + edgeSpace;

		return objectPos;
	}
}
