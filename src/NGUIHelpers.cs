/*
 * Refreshes the nearest UIPanel found through NGUITools.FindInParents, and does nothing when the
 * object is null or no panel is found.
 */
using UnityEngine;

public class NGUIHelpers {

	public NGUIHelpers ()
	{
	}

	public static void RefreshPanelForGameObject (GameObject gameObject)
	{
		if (gameObject != null) {
			UIPanel panel = NGUITools.FindInParents<UIPanel> (gameObject);
			if (panel != null) {
				panel.Refresh ();
			}
		}
	}
}
