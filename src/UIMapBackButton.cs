/*
 * Click handler that steps back through UIMap's history.
 */
using UnityEngine;

public class UIMapBackButton : MonoBehaviour {

	public virtual void OnClick()
	{
		UIMap.GoBack();
	}
}
