/*
 * Positions this object each frame inside a reference rectangle, taken from its own panel, else
 * its own widget, else the camera's pixel rect. The rectangle is written into the inherited mRect.
 * A point is then derived from it with anchor, anchorScale, anchorBase and relativeOffset,
 * converted to world space, and applied only when it differs from the current position. Nothing
 * moves while the inherited animation is playing.
 */
using UnityEngine;

/// <summary>
/// Attach this script to a widget that you want to be anchored to the left/right/top/bottom side of the screen (or all 4).
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Anchor (float)")]
public class UIFloatAnchor : UIAnchor
{
	public Vector2 anchor = new Vector2(0.5f, 0.5f);
	public Vector2 anchorScale = new Vector2(1.0f, 1.0f);
	public Vector2 anchorBase = new Vector2(0.0f, 0.0f);
	
	UIPanel _cachedPanel = null;
	UIWidget _cachedWidget = null;
	
	void Start()
	{
		_cachedPanel = gameObject.GetComponent<UIPanel>();
		_cachedWidget = gameObject.GetComponent<UIWidget>();
	}
	
	void Update ()
	{
		if (mAnim != null && mAnim.enabled && mAnim.isPlaying) return;

		bool stop = false;

		if (_cachedPanel != null)
		{
			if (_cachedPanel.clipping == UIDrawCall.Clipping.None)
			{
				// Panel has no clipping -- use the screen dimensions
				float ratio = (mRoot != null) ? (float)mRoot.activeHeight / Screen.height * 0.5f : 0.5f;
				// With activeHeight 720 on a 1080-pixel screen the ratio is 720/1080*0.5, about
				// 0.333, so a 1920-wide screen gives xMin -640 and xMax 640.
				mRect.xMin = -Screen.width * ratio;
				mRect.yMin = -Screen.height * ratio;
				mRect.xMax = -mRect.xMin;
				mRect.yMax = -mRect.yMin;
			}
			else
			{
				// Panel has clipping -- use it as the rectangle
				Vector4 pcr = _cachedPanel.clipRange;
				mRect.x = pcr.x - pcr.z * 0.5f;
				mRect.y = pcr.y - pcr.w * 0.5f;
				mRect.width = pcr.z;
				mRect.height = pcr.w;
			}
		}
		else if (_cachedWidget != null)
		{
			Transform wt = _cachedWidget.cachedTransform;
			Vector3 s = wt.localScale;
			Vector3 lp = wt.localPosition;
			Vector3 rt = _cachedWidget.relativeSize;
			Vector3 po = _cachedWidget.pivotOffset;
			po.y -= 1f;
			po.x *= _cachedWidget.relativeSize.x * s.x;
			po.y *= _cachedWidget.relativeSize.y * s.y;

			mRect.x = lp.x+po.x;
			mRect.y = lp.y+po.y;
			mRect.width = rt.x * s.x;
			mRect.height = rt.y * s.y;
		}
		else if (uiCamera != null)
		{
			stop = true;
			mRect = uiCamera.pixelRect;
		}
		else return;

		// The formula scales the sum xMin+xMax, not the width. With the camera rect 0..800, anchor
		// 0.5, scale 1 and base 0 give x 400, the centre. A rect centred on zero sums to 0
		// whatever the anchor, which leaves only relativeOffset times the width.
		Vector3 pos = new Vector3(
			(mRect.xMin + mRect.xMax) * (anchor.x * anchorScale.x + anchorBase.x) + relativeOffset.x * mRect.width, 
			(mRect.yMin + mRect.yMax) * (anchor.y * anchorScale.y + anchorBase.y) + relativeOffset.y * mRect.height, 
			0f);

		if (stop)
		{
			if (uiCamera.orthographic)
			{
				pos.x = Mathf.Round(pos.x);
				pos.y = Mathf.Round(pos.y);
			}

			pos.z = uiCamera.WorldToScreenPoint(mTrans.position).z;
			pos = uiCamera.ScreenToWorldPoint(pos);
		}
		else
		{
			pos.x = Mathf.Round(pos.x);
			pos.y = Mathf.Round(pos.y);
			
			if (_cachedPanel != null)
			{
				pos = _cachedPanel.cachedTransform.TransformPoint(pos);
			}
			else if (_cachedWidget != null)
			{
				Transform t = _cachedWidget.cachedTransform.parent;
				if (t != null) pos = t.TransformPoint(pos);	
			}

			pos.z = mTrans.position.z;
		}

		if (mTrans.position != pos)
		{
			mTrans.position = pos;
		}

		if ( runOnlyOnce && Application.isPlaying )
			Destroy( this );
	}
}
