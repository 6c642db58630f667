// Stand-in for the Unity engine (UnityEngine): Mesh (vertex data kept, bounds from vertices) and MeshFilter.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Setting vertices recalculates the bounds here, whereas Unity recalculates them when
    /// triangles are assigned.
    /// </summary>
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Bounds m_Bounds;

        public Mesh() { name = ""; }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }
        /// <summary>
        /// Triangle indices are not checked against the vertex count here; Unity rejects
        /// out-of-range indices with an error.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];
        /// <summary>
        /// These getters return the stored array itself, so editing it edits the mesh; Unity's
        /// getters return copies.
        /// </summary>
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Color[] colors { get; set; } = new Color[0];
        public bool isReadable { get { return true; } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 mn = m_Vertices[0], mx = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            Bounds b = new Bounds();
            b.SetMinMax(mn, mx);
            m_Bounds = b;
        }

        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            colors = new Color[0];
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }

        // As in Unity: the first access gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced)
                {
                    Mesh copy = new Mesh();
                    if ((object)m_Mesh != null)
                    {
                        copy.vertices = m_Mesh.vertices;
                        copy.triangles = m_Mesh.triangles;
                        copy.uv = m_Mesh.uv;
                        copy.normals = m_Mesh.normals;
                        copy.tangents = m_Mesh.tangents;
                        copy.colors = m_Mesh.colors;
                        copy.bounds = m_Mesh.bounds;
                        copy.name = m_Mesh.name + " Instance";
                    }
                    m_Mesh = copy;
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }
}
