// Stand-in for the Unity engine (UnityEngine.UI): Graphic, Text, Image, RawImage; keep what is set on them, draw nothing.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        static Material s_DefaultMaterial;

        public virtual Color color { get; set; } = Color.white;

        Material m_Material;
        public virtual Material material
        {
            get
            {
                if ((object)m_Material != null) return m_Material;
                if (!s_DefaultMaterial) s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
                return s_DefaultMaterial;
            }
            set { m_Material = value; }
        }

        public virtual Texture mainTexture { get { return Texture2D.whiteTexture; } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;

        public override Texture mainTexture
        {
            // Unity's Text also falls back when the font material has no texture; in this stub
            // that case gives null.
            get { return (object)font != null && (object)font.material != null ? font.material.mainTexture : base.mainTexture; }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        public override Texture mainTexture
        {
            get
            {
                Sprite s = sprite;
                // Unity's Image, lacking a sprite, first tries its material's main texture; this
                // stub goes straight to the white texture.
                if ((object)s == null) return base.mainTexture;
                return s.texture;
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public override Texture mainTexture { get { return (object)texture != null ? texture : base.mainTexture; } }
    }
}
