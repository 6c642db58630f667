/*
 * Sets the sibling UISprite's alpha to opacity on enable and again every frame, in edit mode as
 * well, so a change to opacity shows at once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteAlpha : MonoBehaviour {

	UISprite sprite;
	public float opacity = 1;
	
	void OnEnable () {
		sprite = GetComponent<UISprite>();
		// The bool cast on a Unity object is false when the component is missing or destroyed.
		if ((bool) sprite) {
			sprite.alpha = opacity;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if ((bool) sprite) {
			sprite.alpha = opacity;
		}
	}
}
