/*
 * Slides this object between its starting local position and that position plus outerPosition's
 * local offset, one tweened action at a time. Start records both positions. In jumps to the outer
 * spot and eases back after inDelay; Out eases outward and then deactivates the object. inCount
 * lets later slide-ins skip the delay.
 */
using UnityEngine;
using UnityHelpers;

public class UIInOut : MonoBehaviour 
{
	public Transform outerPosition;

	public float duration = 0.3f;
	public float inDelay = 0.1f;

	public bool easeInOnEnable = false;
    public bool delayOnlyFirstTime = false;

	Vector3 originalLocalPosition = Vector3.zero;
	Vector3 outerLocalPosition = Vector3.zero;
	
	bool started = false;
    int inCount = 0;

	UnityHelpers.Action currentAction;

	void Awake()
	{
	}

	void OnEnable()
	{
		if (started && easeInOnEnable)
		{
			In();
		}
	}

	void Start()
	{
		originalLocalPosition = transform.localPosition;
		outerLocalPosition = originalLocalPosition + outerPosition.transform.localPosition;

		started = true;

		if (easeInOnEnable)
		{
			In();
		}
	}

	void OnDisable ()
	{
		// A running action is cut short here: the object snaps home and inCount drops by one. Both
		// callbacks clear currentAction first, so an In or Out that completes, including Out's own
		// deactivation, leaves inCount alone.
		if(currentAction != null)
		{
			currentAction.Abort();
			transform.localPosition = originalLocalPosition;
			currentAction = null;
            inCount--;
		}
	}

	public void In()
	{
		if(outerPosition != null)
		{
			gameObject.SetActive(true);

			transform.localPosition = outerLocalPosition;

            //To avoid showing ugly in/out of buttons in the tab
            if (delayOnlyFirstTime && inCount > 0)
            {
                // This overwrites the inspector values for every later call, and Out then also
                // uses 0.3 s.
                inDelay = 0f;
                duration = 0.3f;
            }
					
			var actionMoveTo = new MoveLocalTo(originalLocalPosition, duration, true);
			var actionEaseExpOut = new EaseExponentialOut(actionMoveTo); 

			var callback = new Call(()=>
			{
					currentAction = null;
					transform.localPosition = originalLocalPosition;
			});

            inCount++;

			currentAction = new Sequence(new DelayTime(inDelay), actionEaseExpOut, callback);
			currentAction.Start(gameObject);
		}
	}

	public void Out()
	{
		if(outerPosition != null)
		{
			transform.localPosition = originalLocalPosition;
					
			var actionMoveTo = new MoveLocalTo(outerLocalPosition, duration, true);
			var actionEaseExpOut = new EaseExponentialOut(actionMoveTo); 

			var callback = new Call(()=>
			                        {
				currentAction = null;
				gameObject.SetActive(false);
			});
			
			currentAction = new Sequence(actionEaseExpOut, callback);
			currentAction.Start(gameObject);
		}
	}
}
