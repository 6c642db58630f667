/*
 * Gives the attached UITexture a material from the rect-hole shader, passing the hole's center and
 * half-size as _clipRange and the widget's color as _Color.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class FadeWithRectHole : MonoBehaviour {

	public void Show(Bounds rectHole) {
		var tex = GetComponent<UITexture>();
		// Each Show creates a new Material, so the hole values go to this texture only.
		tex.material = new Material(Shader.Find("Gun/RectHoleShader2"));
		var widget = GetComponent<UIWidget>();
		Color widgetColor = widget.color;
		tex.material.SetVector("_clipRange", new Vector4(rectHole.center.x, rectHole.center.y, rectHole.extents.x, rectHole.extents.y));
		tex.material.SetVector("_Color", new Vector4(widgetColor.r, widgetColor.g, widgetColor.b, widgetColor.a));
	}
}
