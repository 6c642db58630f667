// Stand-in for the Unity engine (UnityEngine): Collider family (box, sphere, capsule, mesh) with world bounds for ray casts.
namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get
            {
                if (gameObject == null) return null;
                Rigidbody rb = gameObject.GetComponentInParent<Rigidbody>();
                return rb;
            }
        }

        // World-space axis-aligned bounds of the collider's shape.
        public Bounds bounds { get { return ComputeWorldBounds(); } }

        internal virtual Bounds ComputeWorldBounds()
        {
            Transform t = transform;
            return new Bounds(t != null ? t.position : Vector3.zero, Vector3.zero);
        }

        // World bounds of a local-space box (center, size) under this collider's transform.
        internal Bounds LocalBoxToWorld(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            if (t == null) return new Bounds(center, size);
            Matrix4x4 m = t.localToWorldMatrix;
            Vector3 e = size * 0.5f;
            Vector3 wc = m.MultiplyPoint3x4(center);
            // Extents of a transformed box: sum of |column| * extent per axis.
            Vector3 we = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(wc, we * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds ComputeWorldBounds() { return LocalBoxToWorld(center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal override Bounds ComputeWorldBounds()
        {
            Transform t = transform;
            if (t == null) return new Bounds(center, Vector3.one * radius * 2f);
            Vector3 s = t.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(t.TransformPoint(center), Vector3.one * r * 2f);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // 0 = X, 1 = Y, 2 = Z axis.
        public int direction { get; set; } = 1;

        internal override Bounds ComputeWorldBounds()
        {
            Vector3 size = Vector3.one * radius * 2f;
            int axis = Mathf.Clamp(direction, 0, 2);
            size[axis] = Mathf.Max(height, radius * 2f);
            return LocalBoxToWorld(center, size);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Bounds ComputeWorldBounds()
        {
            Mesh mesh = sharedMesh;
            if ((object)mesh == null && gameObject != null)
            {
                MeshFilter mf = gameObject.GetComponent<MeshFilter>();
                if ((object)mf != null) mesh = mf.sharedMesh;
            }
            if ((object)mesh == null) return base.ComputeWorldBounds();
            Bounds b = mesh.bounds;
            return LocalBoxToWorld(b.center, b.size);
        }
    }
}
