/*
 * On enable, even in the editor, scales an attached UISprite to the screen's pixel size.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISpriteFullScreen : MonoBehaviour {
	void OnEnable () {
		UISprite sprite = GetComponent<UISprite>();

		if(sprite != null)
			sprite.transform.localScale = new Vector3(Screen.width, Screen.height, 1);
	}
}
