// Stand-in for the Unity engine (UnityEngine.UI): Selectable, ColorBlock, Button (onClick event), ScrollRect; state kept, no input routing or drawing.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        /// <summary>
        /// Unity's default block also sets selectedColor to the 245 grey; this stub has no such
        /// property.
        /// </summary>
        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock c = new ColorBlock();
                c.normalColor = new Color32(255, 255, 255, 255);
                c.highlightedColor = new Color32(245, 245, 245, 255);
                c.pressedColor = new Color32(200, 200, 200, 255);
                c.disabledColor = new Color32(200, 200, 200, 128);
                c.colorMultiplier = 1f;
                c.fadeDuration = 0.1f;
                return c;
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor
                && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
        }
        public override bool Equals(object obj) { return obj is ColorBlock && Equals((ColorBlock)obj); }
        public override int GetHashCode() { return normalColor.GetHashCode() ^ pressedColor.GetHashCode(); }
        public static bool operator ==(ColorBlock a, ColorBlock b) { return a.Equals(b); }
        public static bool operator !=(ColorBlock a, ColorBlock b) { return !a.Equals(b); }
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        bool m_Interactable = true;

        /// <summary>
        /// This only stores the flag; Unity's setter also updates the visual state and drops the
        /// EventSystem selection when disabling a selected object.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }
    }
}
