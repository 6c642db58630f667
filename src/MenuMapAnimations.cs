/*
 * Plays a staggered drop-in entrance for a fixed set of UI objects whenever the component is
 * re-enabled after its first Start. Start records each object's resting local position once.
 * AnimateObjects then restarts one coroutine per object. Each coroutine lifts its object 150
 * units, waits, and fades its alpha up while easing it back down to the recorded position.
 */
using UnityEngine;
using System.Collections;

public class MenuMapAnimations : MonoBehaviour {

    [SerializeField]
    GameObject[] dropDownObjects;
    Vector3[] StartPosdropDownObjects;

    public AnimationCurve dropDownCurve;
    public int dropDownCountTimer = 10;

    private bool isAnimating = false;
    private bool inited = false;
	void Start ()
    {
        if (!inited)
        {
            inited = true;
            isAnimating = false;
            StartPosdropDownObjects = new Vector3[dropDownObjects.Length];
            for (int i = 0; i < dropDownObjects.Length; i++)
            {
                StartPosdropDownObjects[i] = dropDownObjects[i].transform.localPosition;
            }
        }
	}
    
    void OnEnable()
    {
        // Unity runs OnEnable before Start on the first activation, so nothing animates until the
        // resting positions have been recorded.
        if (inited)
            AnimateObjects();
    }

    public void AnimateObjects()
    {
        isAnimating = true;
        // Stopping running coroutines first makes a re-trigger start again from the recorded
        // positions rather than mixing two animations.
        StopAllCoroutines();
        for (int i = 0; i < dropDownObjects.Length; i++)
        {
            StartCoroutine(DropDownAnim2(dropDownObjects[i], i));
        }
    }

    IEnumerator DropDownAnim2(GameObject o, int value)
    {
        o.SetActive(false);

        Vector3 startPos = StartPosdropDownObjects[value];
        o.transform.localPosition = startPos;
        UIWidget currentSprite = o.GetComponent<UIWidget>();
        currentSprite.alpha = 0;
        o.transform.localPosition += Vector3.up * 150f;
        // Object i waits i/20 seconds, so with four objects the last one starts 0.15 s after the
        // first.
        yield return new WaitForSeconds(value/20f);
        o.SetActive(true);

        for (int i = 0; i <= dropDownCountTimer; i++)
        {
            yield return null;
            currentSprite.alpha = (float)i / (float)dropDownCountTimer;
            // Each frame closes 40% of the remaining gap. With the default 10 the loop runs 11
            // frames and leaves 0.6^11 of the 150-unit lift, about 0.5 units, which the assignment
            // below snaps away.
            o.transform.localPosition = Vector3.Lerp(o.transform.localPosition, startPos, 0.4f);
        }
        o.transform.localPosition = startPos;
        if(value == dropDownObjects.Length-1)
            isAnimating = false;
    }
}
