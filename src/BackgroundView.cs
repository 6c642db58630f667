/*
 * Applies one color to two ray textures and a blob texture. With live updating on, it reapplies
 * the color whenever it changes, and an optional mode steps the hue every frame.
 */
using UnityEngine;

public class BackgroundView : MonoBehaviour {

	[SerializeField]
	private UITexture LeftRotatingRays;
	[SerializeField]
	private UITexture RightRotatingRays;
	[SerializeField]
	private UITexture ColoredBlob;
	[SerializeField]
	private Color color;
	[SerializeField]
	private bool lifeUpdate;
	[SerializeField]
	private bool hippyMode;

	Color lastColor;

	// Use this for initialization
	void Start ()
	{
		SetBackgroundColor(color);
		lastColor = color;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (lifeUpdate)
		{
			if (hippyMode)
			{
				float h;
				float s;
				float v;

				Color.RGBToHSV(color,out h, out s, out v);

				// The hue advances 0.01 per frame, so a full cycle takes about 100 frames and
				// depends on frame rate. Once the hue passes 1, it wraps to 0.
				h += 0.01f;

				if(h > 1)
					h = 0f;

				color = Color.HSVToRGB(h,s,v);
			}

			if(color != lastColor)
			{
				SetBackgroundColor(color);
				lastColor = color;
			}
		}
	}

	public void SetBackgroundColor(Color color)
	{
		this.color = color;
		lastColor = color;
		LeftRotatingRays.color = color;
		RightRotatingRays.color = color;
		ColoredBlob.color = color;
	}
}
