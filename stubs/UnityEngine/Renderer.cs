// Stand-in for the Unity engine (UnityEngine): Renderer family (mesh, skinned, sprite, line, trail); keep materials and settings, draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Shared = new Material[0];
        bool m_Instanced;
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
            set
            {
                if (m_Shared.Length == 0) m_Shared = new Material[1];
                else m_Shared = (Material[])m_Shared.Clone();
                m_Shared[0] = value;
                m_Instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Shared.Clone(); }
            set { m_Shared = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = false; }
        }

        // As in Unity: the first access gives this renderer its own copies of the shared materials.
        public Material material
        {
            get
            {
                Instance();
                return m_Shared.Length > 0 ? m_Shared[0] : null;
            }
            set { sharedMaterial = value; m_Instanced = true; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_Shared.Clone(); }
            set { sharedMaterials = value; m_Instanced = true; }
        }

        void Instance()
        {
            if (m_Instanced) return;
            if (m_Shared.Length == 0) m_Shared = new Material[] { new Material(Shader.Find("Standard")) };
            Material[] copies = new Material[m_Shared.Length];
            for (int i = 0; i < m_Shared.Length; i++)
            {
                Material src = m_Shared[i];
                if ((object)src == null) continue;
                copies[i] = new Material(src);
                copies[i].name = src.name + " (Instance)";
            }
            m_Shared = copies;
            m_Instanced = true;
        }

        // World bounds: the local bounds of the drawn mesh under this renderer's transform.
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                Transform t = transform;
                if (t == null) return local;
                Matrix4x4 m = t.localToWorldMatrix;
                Vector3 e = local.extents;
                Vector3 we = new Vector3(
                    Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                    Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                    Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
                return new Bounds(m.MultiplyPoint3x4(local.center), we * 2f);
            }
        }

        internal virtual Bounds LocalBounds()
        {
            if (gameObject != null)
            {
                MeshFilter mf = gameObject.GetComponent<MeshFilter>();
                if ((object)mf != null && (object)mf.sharedMesh != null) return mf.sharedMesh.bounds;
            }
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Bounds m_LocalBounds;
        bool m_LocalBoundsSet;

        public Mesh sharedMesh { get; set; }

        public Bounds localBounds
        {
            get
            {
                if (m_LocalBoundsSet) return m_LocalBounds;
                return (object)sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            }
            set { m_LocalBounds = value; m_LocalBoundsSet = true; }
        }

        internal override Bounds LocalBounds() { return localBounds; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        internal override Bounds LocalBounds()
        {
            return (object)sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public sealed class LineRenderer : Renderer
    {
        readonly List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public int positionCount
        {
            get { return m_Positions.Count; }
            set
            {
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
                if (m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            // An index outside the list is ignored without a message, while Unity logs an error
            // for it.
            if (index < 0 || index >= m_Positions.Count) return;
            m_Positions[index] = position;
        }
        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Count) return Vector3.zero;
            return m_Positions[index];
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;

        /// <summary>
        /// The body is empty because no trail points are kept, unlike Unity, where Clear removes
        /// every point the trail has laid down.
        /// </summary>
        public void Clear() { }
    }
}
