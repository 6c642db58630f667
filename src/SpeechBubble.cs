/*
 * Runs a speech bubble over an enemy: its properties pass size, text and font size through to the
 * sprite and label, and Show sets an animator flag and plays a sound only when the state actually
 * changes. Each frame it hides once its enemy is dead, and the whole object is destroyed when
 * ChallengeStarted fires.
 */
using UnityEngine;

/// <summary>
/// Handles blue bubble/speech people over ChallengeBalance enemy behaviour.
/// </summary>
[ExecuteInEditMode]
public class SpeechBubble : MonoBehaviour {

    public UISprite bubble;
    public UILabel textLabel;
    public AudioClip bubbleSound;
    public Transform pointer;
    public Vector3 pointerOffset;

    [HideInInspector] public Enemy enemy;

    const float BUBBLE_SOUND_VOLUME = 0.8f;

    Animator animator;
    bool isShowing = false;

    int showAnimHash = Animator.StringToHash("Show");

    #region Width & Height & Text & FontSize & PointerOffset
    public int Width {
        get { return bubble.width; }
        set { bubble.width = value; }
    }

    public int Height {
        get { return bubble.height; }
        set { bubble.height = value; }
    }

    public string Text {
        get { return textLabel.text; }
        set { textLabel.text = value; }
    }

    public int FontSize {
        get { return textLabel.fontSize; }
        set { textLabel.fontSize = value; }
    }

	Vector3 startingPointerPosition;

    public Vector3 PointerOffset {
		// The offset is added to the position captured in Awake, so each set replaces the previous
		// offset instead of adding to it.
		set { pointer.localPosition = startingPointerPosition + value; }
    }
	#endregion

    #region Life cycle

    void Awake() {
        animator = GetComponent<Animator>();
		startingPointerPosition = pointer.localPosition;

		// Registered in Awake and removed in OnDestroy, so a disabled bubble still reacts to
		// ChallengeStarted.
		EvtBase<EvtDelegate>.Register("ChallengeStarted", OnMissionStarted);
    }

	void OnDestroy() {
		EvtBase<EvtDelegate>.Unregister("ChallengeStarted", OnMissionStarted);
	}

	void OnMissionStarted() {
		Destroy(this.gameObject);
	}

	#endregion

    /// <summary>
    /// Shows/hides the bubble.
    /// Good to use after detecting Enemy States change.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void Show(bool show = true) {
        // The comparison with isShowing stops Update's repeated Show(false) calls from resetting
        // the animator every frame.
        if (isShowing != show) {
            isShowing = show;
            animator.SetBool(showAnimHash, show);

            if (show) {
                // PlayClipAtPoint plays from a temporary source at the bubble, so the sound does
                // not depend on this object staying alive.
                AudioSource.PlayClipAtPoint(bubbleSound, gameObject.transform.position, BUBBLE_SOUND_VOLUME);
            }
        }
    }

    void Update() {
        // A bubble with no enemy assigned is never hidden by this check.
        if (enemy != null && !enemy.alive) {
            Show(false);
        }
    }
}
