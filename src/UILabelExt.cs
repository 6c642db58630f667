/*
 * Applies a case style to text assigned through the text property, so the getter returns the
 * converted text that was stored rather than the value passed in.
 */
using UnityEngine;

public class UILabelExt : UILabel
{
    public const string XChar = "#";

    [HideInInspector][SerializeField]
    public CapsStyle capsStyle;

    [HideInInspector][SerializeField]
    public bool allowOtherStyle = true;

    public enum CapsStyle
    {
        None,
        Lower,
        Upper
    }

    /// <summary>
    /// Conversion happens only when text is set, and None stores the value unchanged.
    /// </summary>
    public override string text
    {
        get
        {
            return base.text;
        }
        set
        {
            switch (this.capsStyle)
            {
                case CapsStyle.None: base.text = value; break;
                case CapsStyle.Lower: base.text = Convert(value, false); break;
                case CapsStyle.Upper: base.text = Convert(value, true); break;
            }
        }
    }

    private string Convert(string value, bool upper)
    {
        // With allowOtherStyle false, each character not already in the target case becomes a
        // space and the length is kept, so "Ab1" with Upper gives "A" followed by two spaces.
        if (this.allowOtherStyle)
        {
            return upper ? value.ToUpper() : value.ToLower();
        }

        string ret = string.Empty;
        char[] charArr = value.ToCharArray();

        foreach(char c in charArr)
        {
            ret += upper ? char.IsUpper(c) ? c : ' ' : char.IsLower(c) ? c : ' ';
        }

        return ret;
    }
}
