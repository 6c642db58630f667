/*
 * Scrolls a credits label upward every frame and snaps it back to its starting local position once
 * it has risen past a fraction of the label's height.
 */
using UnityEngine;

public class CreditsMover : MonoBehaviour
{
    UILabelExt label;
    Vector3 startingLocalPosition;
    [SerializeField] int speed = 1;
    [SerializeField] float creditsLoopModifier = 0.8f;

    void Awake()
    {
        label = GetComponent<UILabelExt>();
        startingLocalPosition = transform.localPosition;
    }

    void Update()
    {
        // With a label height of 1000 and the default modifier of 0.8, the reset happens once
        // local y exceeds 800, measured from the parent and not from the start position.
        if (transform.localPosition.y > (label.height * creditsLoopModifier))
        {
            transform.localPosition = startingLocalPosition;
        }
        // Using smoothDeltaTime makes speed units per second, with frame-time spikes smoothed out.
        transform.localPosition += new Vector3(0f, speed * Time.smoothDeltaTime, 0f);
    }
}
