// Stand-in for the Unity engine (UnityEngine): Material, keeps its shader and the property values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Property values sit in id-keyed lists with no link to the shader, so a property never set
    /// reads back as Get's fixed fallback, whereas Unity gives the shader's declared default.
    /// </summary>
    public class Material : Object
    {
        // Property ids and values side by side (lists, so Instantiate copies them).
        List<int> m_Ids = new List<int>();
        List<object> m_Values = new List<object>();

        static readonly int s_Color = Shader.PropertyToID("_Color");
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            if ((object)source != null)
            {
                shader = source.shader;
                m_Ids = new List<int>(source.m_Ids);
                m_Values = new List<object>(source.m_Values);
                renderQueue = source.renderQueue;
                name = source.name;
            }
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }
        public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }

        void Set(int id, object value)
        {
            int i = m_Ids.IndexOf(id);
            if (i >= 0) m_Values[i] = value;
            else { m_Ids.Add(id); m_Values.Add(value); }
        }

        T Get<T>(int id, T fallback)
        {
            int i = m_Ids.IndexOf(id);
            return i >= 0 && m_Values[i] is T ? (T)m_Values[i] : fallback;
        }

        public void SetFloat(string name, float value) { Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { Set(nameID, value); }
        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }

        public void SetInt(string name, int value) { Set(Shader.PropertyToID(name), (float)value); }
        public void SetInt(int nameID, int value) { Set(nameID, (float)value); }
        public int GetInt(string name) { return (int)Get(Shader.PropertyToID(name), 0f); }
        public int GetInt(int nameID) { return (int)Get(nameID, 0f); }

        public void SetColor(string name, Color value) { Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { Set(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        /// <summary>
        /// An unset _Color reads white here, and any other unset color reads clear black.
        /// </summary>
        public Color GetColor(int nameID) { return Get(nameID, nameID == s_Color ? Color.white : new Color(0f, 0f, 0f, 0f)); }

        public void SetVector(string name, Vector4 value) { Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { Set(nameID, value); }

        public void SetTexture(string name, Texture value) { Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { Set(nameID, value); }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name), null); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }
    }
}
