/*
 * Flashes a hidden UI texture when the activateBonus event carries a gear item whose key matches
 * boost, or when the optional event named by additionEvent fires. Listeners are added on enable
 * and removed on disable. A flash fades in, holds, fades out and then hides the texture again.
 */
using UnityEngine;
using UnityHelpers;

public class EffectLayer : MonoBehaviour {
	public GearItem boost;
	private UITexture texture;
	public string additionEvent = string.Empty;
	void Awake(){
		texture = GetComponent<UITexture>();
		texture.enabled = false;
	}
	void OnEnable(){
		EvtBase<EvtDelegate<GearItem>>.Register("activateBonus", HandleItem);
		if (!string.IsNullOrEmpty(additionEvent))
		{
			EvtBase<EvtDelegate>.Register(additionEvent, Handle);
		}
	}
	void OnDisable(){
		EvtBase<EvtDelegate<GearItem>>.Unregister("activateBonus", HandleItem);
		if (!string.IsNullOrEmpty(additionEvent))
		{
			EvtBase<EvtDelegate>.Unregister(additionEvent, Handle);
		}
	}
	void HandleItem(GearItem item){
		if (item != null && boost != null && item.itemKey == boost.itemKey)
		{
			Handle();
		}
	}
	void Handle(){
		// The enabled flag doubles as a busy flag that only the final Call step clears, so
		// triggers during a flash are ignored.
		if (!texture.enabled)
		{
			texture.enabled = true;
			texture.alpha = 0.0f;
			FadeUIWidgetTo showUp = new FadeUIWidgetTo (0.8f, 1.0f);
			EaseExponentialOut easeUp = new EaseExponentialOut (showUp);
			FadeUIWidgetTo wait = new FadeUIWidgetTo (0.1f, 0.5f);
			FadeUIWidgetTo showDown = new FadeUIWidgetTo (0.8f, 0.5f);
			FadeUIWidgetTo hideDown = new FadeUIWidgetTo (0.0f, 1.0f);
			EaseExponentialOut easeDown = new EaseExponentialOut (hideDown);
			Call disable = new Call (()=>{
				texture.enabled = false;
			});
			Sequence seq = new Sequence (
				easeUp,
				wait,
				showDown,
				easeDown,
				disable
			);
			seq.Start(gameObject);
		}
	}
}
