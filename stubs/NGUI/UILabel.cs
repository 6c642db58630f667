// Stand-in for NGUI (UILabel): keeps its text and font settings; draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] protected string mText = "";

    public int fontSize = 16;
    public Font trueTypeFont;
    public Overflow overflowMethod = Overflow.ShrinkContent;
    public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
    public int maxLineCount = 0;
    public int spacingX = 0;
    public int spacingY = 0;

    public virtual string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    /// <summary>
    /// The size the text would take: each character half the font size wide, each line one font size
    /// high (nothing is rendered, so this is a measure, not a layout).
    /// </summary>
    public Vector2 printedSize
    {
        get
        {
            string t = mText ?? "";
            if (t.Length == 0) return Vector2.zero;
            string[] lines = t.Split('\n');
            int longest = 0;
            foreach (string l in lines) if (l.Length > longest) longest = l.Length;
            float w = longest * (fontSize * 0.5f + spacingX);
            float h = lines.Length * (fontSize + spacingY);
            return new Vector2(w, h);
        }
    }
}
