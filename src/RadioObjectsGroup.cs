/*
 * Gives a set of objects radio-button behaviour through widget alpha. Selecting a member fades the
 * widgets of every member to zero, then shows the chosen member's widgets at full alpha.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RadioObjectsGroup : MonoBehaviour {
	public GameObject[] radioButtonObjects;
	
	void DeselectAll()
   {
		for (int i = 0; i < radioButtonObjects.Length; ++i)
		{
			List<UIWidget> widgets = UnityHelpers.GameObjectExtensions.GetComponentSOnSelfOrInChilds<UIWidget>(radioButtonObjects[i]);
			SetWidgetAlpha(widgets, 0.0f);
		}
	}

	void SetWidgetAlpha(List<UIWidget> widgets, float value)
	{
		int widgetsCount = widgets.Count();
		UIWidget widget = null;
		for (int i = 0; i < widgetsCount; ++i)
		{
			widget = widgets[i];
			// Widgets on objects with a BoxCollider are skipped, so they keep their alpha while
			// the rest fade.
			if (widget != null && widget.gameObject.GetComponent<BoxCollider>() == null)
			{
				widget.alpha = value;
			}
		}
	}

	public bool SelectObject(GameObject go)
	{
		if (radioButtonObjects != null && radioButtonObjects.Contains(go))
		{
			DeselectAll();
			
			List<UIWidget> widgets = UnityHelpers.GameObjectExtensions.GetComponentSOnSelfOrInChilds<UIWidget>(go);
			SetWidgetAlpha(widgets, 1.0f);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns false for an index outside 0 to Length-1. DeselectAll runs here and again inside
	/// SelectObject.
	/// </summary>
	public bool SelectIndex(int index)
	{
		if(radioButtonObjects != null && index < radioButtonObjects.Length && index > -1)
		{
			DeselectAll();
			SelectObject(radioButtonObjects[index]);
			return true;
		}
		
		return false;
	}
}
