/*
 * Drives every UILabel on this object and its children from one text value. The setter stores the
 * raw string, then substitutes an empty string for infinityKey, formats integers, switches fonts
 * and sizes each label before writing to it. Awake removes the component when no label exists;
 * Start pushes the prefab text, or text set earlier, through the setter, and refreshOnUpdate
 * re-applies it on the next Update.
 */
using UnityEngine;
using System;
using UnityHelpers;
using Random = UnityEngine.Random;

public class UIText : MonoBehaviour {
	private string _text;
	private UILabel[] labels;

	[NonSerialized]
	public bool refreshOnUpdate;

	public bool changeFont;
	public bool autoFormatInt = false;

	public string infinityKey = string.Empty;
	public bool infinity = false;
	public GameObject infinityObject = null;
    public bool resizeFreelyToMaxWidth = false;

    private Font originalFont;

	void Awake(){
		labels = GameObjectExtensions.GetComponentSOnSelfOrInChilds<UILabel>(gameObject).ToArray();

		if (labels.Length <= 0) {
			Destroy (this);
			return;
		}

		if (changeFont) {
			originalFont = labels [0].trueTypeFont;
		}
	}


    public void Start() {
        if(_text != null) // this is already set using SetParams or from another component like UIFormattedInt
            text = _text;
        else { // set using prefab string
            _text = labels[0].text;
            // setting text again to apply parsing
            text = _text;
        }

    }

	public UILabel mainLabel{
		get{
			if (labels == null || labels.Length == 0) {
				labels = GameObjectExtensions.GetComponentSOnSelfOrInChilds<UILabel>(gameObject).ToArray();
			}

			if(labels.Length > 0)
				return labels [0];

			return null;
		}
	}

    public int fontSize {
        get {
            if (mainLabel != null) {
                return mainLabel.fontSize;
            }
            return 0;
        }
        set {
            if (labels == null || labels.Length == 0) {
                labels = GameObjectExtensions.GetComponentSOnSelfOrInChilds<UILabel>(gameObject).ToArray();
            }
            foreach (UILabel l in labels) {
                l.fontSize = value;
            }
        }
    }

	public string text {
		get{
			// Returns the raw value, before infinity substitution or number formatting.
			return _text;
		}
        
		set{
			_text = value;
			if(infinity && infinityObject != null)
			{
				// The key itself is never shown: labels get an empty string and infinityObject is
				// displayed instead.
				if(value == infinityKey)
				{
					value = string.Empty;
					infinityObject.SetActive(true);
				}
				else{
					infinityObject.SetActive(false);
				}
			}

			if(autoFormatInt)
			{
				string formattedInt = value;
				try {
					// Text that is not a whole number is kept as it is.
					formattedInt = FormatIntM(Int64.Parse(value));
				} catch (System.FormatException) {
					formattedInt = value;
				}
				value = formattedInt;
			}

			if (labels == null || labels.Length == 0) {
				labels = GameObjectExtensions.GetComponentSOnSelfOrInChilds<UILabel>(gameObject).ToArray();
			}

			if (labels != null) {

				foreach (UILabel l in labels) {

					if(changeFont)
					{
						if (Localization.useSystemFont) {
							// Each label's font is compared first so it is only reassigned when it
							// differs; the fallback is the font the first label had in Awake.
							if (l.trueTypeFont != UnityHelpers.MonoSingleton<LocalizationManager>.instance.GetSystemFont())
								l.trueTypeFont = UnityHelpers.MonoSingleton<LocalizationManager>.instance.GetSystemFont ();
						} else if (l.trueTypeFont != originalFont)
							l.trueTypeFont = originalFont;
					}

                    if (resizeFreelyToMaxWidth) {
                        UIWidget parent = gameObject.GetComponent<UIWidget>();
                        l.overflowMethod = UILabel.Overflow.ResizeFreely;
                        l.text = value;
                        // The label first grows to fit its text; when it ends up wider than the
                        // widget on this object it is clamped to that width with shrinking
                        // content, and the text is set again so it lays out at the new size.
                        if (l.width > parent.width) {
                            l.overflowMethod = UILabel.Overflow.ShrinkContent;
                            l.width = parent.width;
                            l.text = value;
                        }
                    } else {
					    l.text = value;
                    }
				}
			}
		}
	}

	void Update(){
		if (refreshOnUpdate) {
			refreshOnUpdate = false;
			// Re-runs the setter with the stored raw text to apply the current font and
			// formatting.
			this.text = text;
		}
	}

	/// <summary>
	/// Example: 2345678 has quotient 2 and remainder 345678, giving "2.34M"; 1050000 gives "1.05M";
	/// 1005000 gives "1M" because a remainder under 10000 is dropped; 12345 gives "12 345"; 9999
	/// stays "9999"; negative values print plain.
	/// </summary>
	public static string FormatIntM(long value){

		long thM = value / 1000000;
		
		if(thM > 0)
		{
			long rem = value % 1000000;
			return thM.ToString() + (rem >= 10000 ? ("." + (rem / 10000).ToString("D2")) : String.Empty) + "M";
		}

		long th = value / 1000;
		long units = value % 1000;

		if(th > 9)
			return th.ToString() + " " + units.ToString("D3");

		return value.ToString();
	}
}
