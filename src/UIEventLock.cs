using UnityEngine;

/// <summary>
/// Empty handlers absorb NGUI events on this object so they do not reach what lies behind it.
/// </summary>
public class UIEventLock : MonoBehaviour
{
	//this class will just block events for this object. Is usefull to do a taparia block for example. just set the callbacks to the objects
	//we want to block, and add this component in nested gameobject.

	void OnHover(bool isOver) {}
	void OnPress(bool isDown) {}
	void OnClick() {}
	void OnDoubleClick() {}
	void OnSelect(bool selected) {}
	void OnDrag(Vector2 delta) {}
	void OnDrop(GameObject drag) {}
	void OnInput(string text) {}
	void OnTooltip(bool show) {}
	void OnScroll(float delta) {}
	void OnKey(KeyCode key) {}
}
