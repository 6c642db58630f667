using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps bitmap-font and system-font labels on one object showing the same text, enabling only the
/// set chosen by Localization.useSystemFont.
/// </summary>
public class UILabelCopy : MonoBehaviour 
{
	string _text;
    UILabel[] dynamicLabels;
    UILabel[] bitmapLabels;

    [System.NonSerialized]
    public bool refreshOnUpdate = false;
    //UI label is too complicated and weird. Propierties aren't always returning what it looks in inspector 
    //and other things are just hard to make it work right, and yet they aren't feature copied because
    //they involve an atlas change, so the text from atlassed label must be managed carefully to don't be saved in dynamic
    //font source.
    public bool autoFormatInt = false;

    public bool infinity = false;
    public GameObject infinityObject;
    public  string infinityKey = string.Empty;

	void Awake () 
	{
		CheckLabels();
	}

    public string text
	{
		get
		{
            return _text; 
		}
		set
		{
            CheckLabels();
			_text = value;

			// Only the active label set gets the new text, so the other keeps its old text until
			// the setting changes and text is set again.
			bool useSystemFont = Localization.useSystemFont;

            //Enable or disable labels depending settings
            //and copy text.
            foreach (UILabel label in dynamicLabels)
            {
                label.enabled = useSystemFont;
                // System-font labels show the text in upper case; bitmap labels get it unchanged.
                if (useSystemFont) label.text = value.ToUpper();
            }

            foreach (UILabel label in bitmapLabels)
            {
                label.enabled = !useSystemFont;
                if (!useSystemFont) label.text = value;
            }
		}
	}

    void CheckLabels()
    {
        // The label split is made once; labels added later are not seen.
        if(dynamicLabels == null || bitmapLabels == null)
        {
            var dynamiclist = new List<UILabel>();
            var bitmapLists = new List<UILabel>();

            var labels = gameObject.GetComponents<UILabel>();

            foreach (var label in labels)
            {
                // Labels with a trueTypeFont count as dynamic; all others are treated as bitmap.
                if (label.trueTypeFont != null) dynamiclist.Add(label);
                else bitmapLists.Add(label);
            }

            dynamicLabels = dynamiclist.ToArray();
            bitmapLabels = bitmapLists.ToArray();
        }
    }

    /// <summary>
    /// Copies layout from the first bitmap label to all dynamic labels; it does nothing when either
    /// set is empty.
    /// </summary>
    public void CopyFromBitmap()
    {
        CheckLabels();

        UILabel from = null;
        if (bitmapLabels != null && bitmapLabels.Length > 0)
        {
            from = bitmapLabels[0];
        }

        CopyFromTo(from, dynamicLabels);
    }

    public void CopyFromDynamic()
    {
        CheckLabels();

        UILabel from = null;
        if (dynamicLabels != null && dynamicLabels.Length > 0)
        {
            from = dynamicLabels[0];
        }

        CopyFromTo(from, bitmapLabels);
    }

    /// <summary>
    /// Only spacing, line limits, overflow, colour and size are copied; font and text stay as they
    /// are.
    /// </summary>
    public void CopyFromTo(UILabel target, UILabel[] destination)
    {
        if (target != null && destination != null && destination.Length > 0)
        {
            foreach (UILabel destLabel in destination)
            {
                destLabel.spacingX = target.spacingX;
                destLabel.spacingY = target.spacingY;
                destLabel.maxLineCount = target.maxLineCount;
                destLabel.overflowMethod = target.overflowMethod;
                destLabel.color = target.color;
                destLabel.width = target.width;
                destLabel.height = target.height;
            }
        }
    }

    /// <summary>
    /// Copies only the size of any widget onto the labels.
    /// </summary>
    public void CopyFromTo(UIWidget widget, UILabel[] destination)
    {
        if (widget != null && destination != null && destination.Length > 0)
        {
            foreach (UILabel destLabel in destination)
            {
                destLabel.width = widget.width;
                destLabel.height = widget.height;
            }
        }
    }
}
