/*
 * Makes an image button act as a toggle that flips on each release, by swapping its sprites. With
 * normal A and pressed B, one toggle makes normal and hover B and pressed A; the next makes normal
 * and hover A and pressed B. With allowDetoggle false, the button stays on once toggled.
 */
using UnityEngine;
using UnityHelpers;

[AddComponentMenu("NGUI/UI/Image Toggle Button")]
public class UIImageToggleButton : UIImageButton 
{
	public bool toggleOnStart = false;
	bool toggled = false;

	public bool allowDetoggle = true;

	void Start()
	{
		if(toggleOnStart)
		{
			Toggle();
			UpdateImage();
		}
	}
	
	protected override void OnPress (bool pressed) 
	{ 
		if(pressed)
		{
		}
		else if( (toggled && allowDetoggle) || !toggled)
		{
			Toggle();
		}

		base.OnPress(pressed);
	}

	void Toggle()
	{
		if (!Application.isPlaying) return;

		toggled = !toggled;

		//normal<---->hover  pressed for ever (no diff images clicked button)
		var tmp = normalSprite;
		hoverSprite = normalSprite = pressedSprite;
		pressedSprite = tmp;

	}

	public void ResetToggle()
	{
		if(toggled)
		{
			Toggle();
			UpdateImage();
		}
	}
}
