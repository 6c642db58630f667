/*
 * Forwards each non-zero drag delta to the CameraController found on CameraControllerOwner, and
 * writes the current and accumulated delta to an optional debug label. OnPress resets the total at
 * the start of each touch, and dragHappened becomes true once the drag has gone far enough.
 */
using UnityEngine;

public class SwipeAreaButton : MonoBehaviour 
{
	public GameObject CameraControllerOwner;
	private CameraController cameraController;
	private bool dragHappened = false;
	
	public UILabel swipeLabel;
	private Vector2 accumulatedDelta = Vector2.zero;
	
	void Start()
	{
		if(CameraControllerOwner == null)
		{
			DDebug.LogError("Player weapon owner was not set.");
			return;
		}
		
		cameraController = CameraControllerOwner.GetComponent<CameraController>();
	}
	
	void OnPress(bool isDown)
	{
		if(isDown) 
		{
			dragHappened = false;
			accumulatedDelta = Vector2.zero;
		}
	}
	
	void OnDrag(Vector2 delta)
	{	
		accumulatedDelta += delta;
		
		// A zero delta only updates the label and does not move the camera.
		if(delta != Vector2.zero)
		{
			cameraController.AddDrag(delta);
			
			if(swipeLabel != null)
			{
				swipeLabel.text = "D = " + delta.ToString() + 
					" AC = " + accumulatedDelta.ToString() + " DRAG ";;
			}
		}
		else
		{
			if(swipeLabel != null)
			{
				swipeLabel.text =  "D = " + delta.ToString() + 
					" AC = " + accumulatedDelta.ToString();
			}
		}
		
		if(dragHappened) return;
		
		// Squared length against 30*30 avoids a square root; an accumulated (20, 25) gives 1025 >
		// 900, so it counts as a drag.
		if(accumulatedDelta.sqrMagnitude > 30*30)
		{
			dragHappened = true;
		}
	}
}
