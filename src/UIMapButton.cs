/*
 * Button that navigates the UIMap on click and shows its selection through a UISelectBase, which
 * UIMap sets whenever the shown view changes.
 */
using UnityEngine;
using System;

public class UIMapButton : MonoBehaviour, IUISelectable<UIMapButton> {

	[SerializeField]
	private BackButtonManager backButtonManager;
	[SerializeField]
	private UISelectBase selectable;
	[SerializeField]
	private bool goBack;
	/// <summary>
	/// Values 0 and above are written to ChallengeMissionSetSlot before navigating.
	/// </summary>
	[Range(-1, 3)]
	[SerializeField]
	[Tooltip("If -1 do not set the world")]
	private int setWorld = -1;
	[SerializeField]
	private string viewName = string.Empty;
	[SerializeField]
	private string detailedViewName = string.Empty;
	[SerializeField]
	private bool isEnabled = true;

	public string StartingViewName{
		get;
		private set;
	}

	public bool selected{
		get{ 
			return selectable && selectable.selected;
		}
		set{
			if(selectable)
				selectable.selected = value;
		} 
	}

	public string ViewName {
		get {
			return viewName;
		}
		set {
			// Keeps only the first name in StartingViewName; the UIMap registration keeps the key
			// it was given in Awake.
			if (String.IsNullOrEmpty (StartingViewName))
				StartingViewName = viewName;

			viewName = value;
		}
	}

	public bool IsEnabled {
		get {
			return isEnabled;
		}
		set {
			isEnabled = value;
		}
	}

	protected virtual void Awake(){
		// Only buttons with a selectable are registered, since UIMap uses them only to set
		// selection.
		if(selectable != null){
			UIMap.RegisterButton(this);
		}

		if (GetComponent<UIButton> () != null) {
			GetComponent<UIButton> ().isEnabled = IsEnabled;
		}
	}

	public virtual void OnClick()
	{
		if (gameObject.activeInHierarchy && IsEnabled) {
			
			// detailedViewName takes priority and skips both setWorld and goBack.
			if (!String.IsNullOrEmpty (detailedViewName)) {
				UIMap.Show(detailedViewName);
			}
			else if (!string.IsNullOrEmpty (ViewName)) {

				if (setWorld >= 0) {
					ChallengeMissionSetSlot.CurrentWorld = setWorld;
					ChallengeMissionSetSlot.OverrideCurrentWorld = true;
				}

				if (goBack) {
					backButtonManager.GoBack ();
				} else {
					UIMap.Show (ViewName);
				}
			}
		}
	}
}
