/*
 * Shows one of four sprites depending on selection and hover state, disabling the others first so
 * only one is visible.
 */
using UnityEngine;

public class UISelectSprite : UISelectBase {
	public UISprite normal;
	public UISprite highlight;
	public UISprite hoverNormal;
	public UISprite hoverHighlight;

	protected bool _selected;

	/// <summary>
	/// The getter reports _selected, whichever sprite is shown.
	/// </summary>
	public override bool selected {
		get {
			return _selected;
		}
		set {
			_selected = value;
			DisableAll ();
			if (highlight != null) {
				highlight.enabled = value;
			}

			if (normal != null) {
				normal.enabled = !value;
			}
		}
	}
		
	/// <summary>
	/// Hover picks the hover variant for the current selection state when one is assigned,
	/// otherwise falls back to that state's plain sprite; an unassigned plain sprite leaves nothing
	/// shown.
	/// </summary>
	public void OnHover (bool isOver) {
		DisableAll ();

		if (_selected) {
			if (isOver && hoverHighlight != null) {
				hoverHighlight.enabled = true;
			} else if (highlight != null) {
				highlight.enabled = true;
			}
		} else if (isOver && hoverNormal != null) {
			hoverNormal.enabled = true;
		} else if(normal != null){
			normal.enabled = true;
		}

	}

	protected void DisableAll() {
		if (normal) {
			normal.enabled = false;
		}

		if (highlight) {
			highlight.enabled = false;
		}

		if (hoverNormal) {
			hoverNormal.enabled = false;
		}

		if (hoverHighlight) {
			hoverHighlight.enabled = false;
		}
	}


}
