/*
 * Counts Update frames and fires the "animate" trigger on an array of Animators at fixed frame
 * counts. The isRepeating flag picks between a looping cycle of two animators and a one-shot
 * sequence across eight.
 */
using UnityEngine;

public class AnimationDelayControler : MonoBehaviour {
	[SerializeField]
	private Animator[] _animators;
	public int _timer;
	private int timeThreshold = 2;
	[SerializeField]
	private bool isRepeating = true;
	
	void Evt_EnableScript()
	{
		
	}
	
	void Evt_DisableScript()
	{
		
	}

	public void EnableRepeat()
	{
		isRepeating = true;
	}

	public void DisableRepeat()
	{
		isRepeating = false;
	}
	
	private void CheckAnim()
	{
		_timer ++;
		// With timeThreshold 2, triggers fire at frames 2, 6, 8, 14, 18 and 22. Indexes 2 to 7
		// fire only when not repeating, so that mode needs eight entries in the array.
		if(_timer == timeThreshold)
		{
			_animators[0].SetTrigger("animate");
			if(!isRepeating)
			{
				_animators[2].SetTrigger("animate");
			}
			
		}
		else if(_timer == timeThreshold*3)
		{
			_animators[1].SetTrigger("animate");
			if(!isRepeating)
			{
				_animators[3].SetTrigger("animate");
			}
			
		}
		else if(_timer == timeThreshold*4)
		{
			if(!isRepeating)
			{
				_animators[4].SetTrigger("animate");
			}
		}
		else if(_timer == timeThreshold*7)
		{
			if(!isRepeating)
			{
				_animators[5].SetTrigger("animate");
			}
			
		}
		else if(_timer == timeThreshold*9)
		{
			if(!isRepeating)
			{
				_animators[6].SetTrigger("animate");
			}
			
		}
		else if(_timer == timeThreshold*11)
		{
			if(!isRepeating)
			{
				_animators[7].SetTrigger("animate");
			}
			
		}
		
		// While repeating, the counter resets at frame 90, and both first parents get a new random
		// roll of 0 to 359 degrees. The second parent is offset a further 60 to 129 degrees.
		if(_timer >= timeThreshold*45 && isRepeating)
		{
			_timer = 0;
			
			int rotation = Random.Range(0,360);
			
			_animators[0].gameObject.transform.parent.localRotation = Quaternion.Euler(0,0, (float) rotation);
			_animators[1].gameObject.transform.parent.localRotation = Quaternion.Euler(0,0, (float) rotation + Random.Range(60,130));
		}
		
		
	}
	
	// Update is called once per frame
	void Update () {
		
		CheckAnim();
	}
}
