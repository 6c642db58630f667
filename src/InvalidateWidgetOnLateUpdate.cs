using UnityEngine;

/// <summary>
/// Runs in the editor as well, so the widgets refresh without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class InvalidateWidgetOnLateUpdate : MonoBehaviour 
{
	UIWidget mWidget;
	UIPanel mPanel;
	// Use this for initialization
	void OnEnable () 
	{
		mWidget = GetComponent<UIWidget>();
		mPanel  = GetComponent<UIPanel>();
		// Invalidates right away on enable so the first frame is not stale.
		LateUpdate();
	}
	
	// Update is called once per frame
	void LateUpdate () 
	{
		if (mWidget != null)
		{
			mWidget.Invalidate(true);
		}
		
		if (mPanel != null)
		{
			mPanel.Invalidate(true);
		}
		
	}
}
