/*
 * Pulses the glow sprite's alpha up and down in a loop driven by counting fixed-update ticks.
 */
using UnityEngine;

/// <summary>
/// Handles pulsing sprite effect
/// </summary>
public class SpritePulse : MonoBehaviour {

	[SerializeField]
	private UISprite glowSprite;

	UIWidget widget;

	private int counterFadeIn;
	private int counterFadeOut;
	private int counterLimit = 40;

	void Start(){
		widget = glowSprite.GetComponent<UIWidget>();
	}

	/// <summary>
	/// Alpha climbs 4/255 per tick to 160/255 when counterFadeIn reaches 40; the same tick starts
	/// counterFadeOut at 40 and counts it down to 0, then the rise restarts, so one pulse takes
	/// about 80 fixed updates. The value -1 marks the idle counter.
	/// </summary>
	void FixedUpdate(){
		if (counterFadeIn >= 0) {
			counterFadeIn++;
			widget.alpha = counterFadeIn * 4.0f/255.0f;
		}
		if (counterFadeIn == counterLimit) {
			counterFadeIn = -1;
			counterFadeOut = counterLimit;
		}
		if(counterFadeOut <= counterLimit && counterFadeIn == -1){
			counterFadeOut--;
			widget.alpha = counterFadeOut*4.0f/255.0f;
		}
		if (counterFadeOut == 0){
			counterFadeOut = -1;
			counterFadeIn = 0;
		}
	}
	
}
