/*
 * Each time the object is enabled, waits 0.2 seconds and then clears the anchor of its UIWidget.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class DisableWidgetAnchorOnEnable : MonoBehaviour
{
	private UIWidget widget;

	private void Awake()
	{
		widget = GetComponent<UIWidget>();
	}

	private void OnEnable()
	{
		UnityHelpers.Delayed.Call(0.2f, delegate
		{
			widget.SetAnchor((GameObject)null);
		});
	}
}
