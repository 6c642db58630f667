/*
 * Turns the fire and movement buttons into floating controls. A click or drag from a touch right
 * of the screen midline moves the fire button under the finger, and one left of it moves the
 * movement button. Each click or drag resets that button's cooldown. Update counts the cooldown
 * down on frames with no touch on that half, and at zero glides the button back to its start
 * position. The movement button's visibility follows the controls type each frame.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main use is to make button's more responsive.
/// </summary>
public class FireAndMovement : MonoBehaviour
{
    private const float _BUTTON_SIZE = 2.0f;
    /// <summary>
    /// Cooldowns count frames: a released button stays put for two frames without a touch on its
    /// half before returning.
    /// </summary>
    private const int _MAX_COOLDOWN = 2;

    [SerializeField]
    private UIButtonDelegate fireDelegate;
    [SerializeField]
    private UIButtonDelegate movementDelegate;

    [SerializeField]
    private GameObject fireButton;
    [SerializeField]
    private GameObject movementButton;

    private UIWidget movementWidget;
    private UIWidget fireWidget;

    /// <summary>
    /// Above zero, the movement button is held where the last touch left it.
    /// </summary>
    private int movementCooldown = 0;

    private int fireCooldown = 0;

    /// <summary>
    /// Return targets are recorded once in Start; later changes to the buttons' layout positions
    /// are not picked up.
    /// </summary>
    private Vector3 fireStartPos;
    private Vector3 movementStartPos;
    [SerializeField]
    private Camera uiCamera;

    private void Awake()
    {
        fireDelegate.onClickHandler += OnFire;
        fireDelegate.onDragHandler += OnDragFire;

        movementDelegate.onClickHandler += OnMovement;
        movementDelegate.onDragHandler += OnDragMovement;

        movementWidget = movementButton.GetComponent<UIWidget>();
        fireWidget = fireButton.GetComponent<UIWidget>();
    }

    private void Start()
    {
        fireStartPos = fireButton.transform.position;
        movementStartPos = movementButton.transform.position;
    }

    private void Update()
    {
        // Runs every frame, so with hidden controls it overrides the alpha set by OnMovement and
        // OnDragMovement.
        movementWidget.alpha = UserPreferences.currentControlsType == ControlsType.hidden ? 0 : 1;

        if (movementCooldown <= 0)
        {
            // MoveTowards never overshoots the start position: at 4 units per second, a 0.016 s
            // frame moves it 0.064 units.
            movementButton.transform.position = Vector3.MoveTowards(movementButton.transform.position, movementStartPos, Time.deltaTime * 4);
        }
        else if (Input.touchCount <= 0)
        {
            movementCooldown--;
        }
        else
        {
            // hasTouch stays true only when no touch lies left of the midline, so a finger on the
            // fire side does not hold the movement button in place.
            bool hasTouch = true;
            foreach (var item in Input.touches)
            {
                if(item.position.x < Screen.width / 2f)
                {
                    hasTouch = false;
                }
            }
            if(hasTouch)
            {
                movementCooldown--;
            }
        }
        if (fireCooldown <= 0)
        {
            fireButton.transform.position = Vector3.MoveTowards(fireButton.transform.position, fireStartPos, Time.deltaTime * 4);
        }
        else if (Input.touchCount <= 0)
        {
            fireCooldown--;
        }
        else
        {
            // Mirrors the movement case: any touch right of the midline keeps the fire cooldown
            // from dropping.
            bool hasTouch = true;
            foreach (var item in Input.touches)
            {
                if(item.position.x > Screen.width / 2f)
                {
                    hasTouch = false;
                }
            }
            if(hasTouch)
            {
                fireCooldown--;
            }
        }
    }

    private void OnDestroy()
    {
        fireDelegate.onClickHandler -= OnFire;
        fireDelegate.onDragHandler -= OnDragFire;

        movementDelegate.onClickHandler -= OnMovement;
        movementDelegate.onDragHandler -= OnDragMovement;
    }

    /// <summary>
    /// With several right-half touches, the last one in Input.touches decides the position. The z
    /// of 2 sets the depth from the UI camera at which the screen point is converted.
    /// </summary>
    private void OnFire()
    {
        foreach (var touch in Input.touches)
        {
            // A touch exactly on the midline moves neither button, since fire needs x above and
            // movement needs x below half the width.
            if (touch.position.x > Screen.width / 2f)
            {
                fireWidget.alpha = 1;
                fireCooldown = _MAX_COOLDOWN;
                Vector3 touchPosition = uiCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, 2));
                fireButton.transform.position = touchPosition;
            }
        }
    }

    private void OnDragFire()
    {
        foreach (var touch in Input.touches)
        {
            if (touch.position.x > Screen.width / 2f)
            {
                // The cooldown never exceeds _MAX_COOLDOWN here, so this resets it to the maximum
                // like a click does.
                if (fireCooldown < _MAX_COOLDOWN)
                {
                    fireCooldown = _MAX_COOLDOWN;
                }
                if(fireWidget.alpha < 1)
                {
                    fireWidget.alpha = 1;
                }
                Vector3 touchPosition = uiCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, 2));
                fireButton.transform.position = touchPosition;
            }
        }
    }

    /// <summary>
    /// The left-half mirror of OnFire; the alpha it sets is overwritten in the next Update when
    /// controls are hidden.
    /// </summary>
    private void OnMovement()
    {
        foreach (var touch in Input.touches)
        {
            if (touch.position.x < Screen.width / 2f)
            {
                movementWidget.alpha = 1;
                movementCooldown = _MAX_COOLDOWN;
                Vector3 touchPosition = uiCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, 2));
                movementButton.transform.position = touchPosition;
            }
        }
    }

    private void OnDragMovement()
    {
        foreach (var touch in Input.touches)
        {
            if (touch.position.x < Screen.width / 2f)
            {
                if (movementCooldown < _MAX_COOLDOWN)
                {
                    movementCooldown = _MAX_COOLDOWN;
                }
                if(movementWidget.alpha < 1)
                {
                    movementWidget.alpha = 1;
                }
                Vector3 touchPosition = uiCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, 2));
                movementButton.transform.position = touchPosition;
            }
        }
    }
}
