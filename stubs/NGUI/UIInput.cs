// Stand-in for NGUI (UIInput): an input field whose label shows the default text while nothing is typed.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public UILabel label;

    [SerializeField] protected string mDefaultText = "";

    public string defaultText
    {
        get { return mDefaultText; }
        set
        {
            mDefaultText = value;
            if (label != null) label.text = value;
        }
    }
}
