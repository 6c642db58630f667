// Stand-in for the Unity engine (UnityEngine): Transform hierarchy and world/local values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        protected internal Transform() { }

        public bool hasChanged { get; set; } = true;

        internal Transform[] ChildrenSnapshot() { return m_Children.ToArray(); }

        // Moves hierarchy links and local values to a replacement transform (RectTransform added to a GameObject).
        internal void ReplaceWith(Transform t)
        {
            t.m_LocalPosition = m_LocalPosition;
            t.m_LocalRotation = m_LocalRotation;
            t.m_LocalScale = m_LocalScale;
            t.m_Parent = m_Parent;
            if (m_Parent != null)
            {
                int i = m_Parent.m_Children.IndexOf(this);
                if (i >= 0) m_Parent.m_Children[i] = t;
            }
            foreach (Transform c in m_Children) { c.m_Parent = t; t.m_Children.Add(c); }
            m_Children.Clear();
            m_Parent = null;
            m_Destroyed = true;
        }

        internal void CopyLocalFrom(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition;
            m_LocalRotation = src.m_LocalRotation;
            m_LocalScale = src.m_LocalScale;
        }

        internal void ResetHierarchyLinks()
        {
            m_Parent = null;
            m_Children.Clear();
        }

        // ---- local values ----
        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        // ---- world values ----
        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            // This multiplies scales axis by axis and ignores rotation, whereas Unity extracts
            // lossyScale from the world matrix. The two differ under a non-uniformly scaled parent
            // with a rotated child. Example: parent (2,1,1) and a child rotated 90° about z with
            // scale 1 give (2,1,1) here, but about (1,2,1) in Unity.
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return Matrix4x4.Inverse(localToWorldMatrix); } }

        // ---- conversions ----
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? q : m_Parent.TransformPoint(q);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            q = Quaternion.Inverse(m_LocalRotation) * (q - m_LocalPosition);
            return DivideByScale(q, m_LocalScale);
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }

        public Vector3 TransformVector(Vector3 v)
        {
            Vector3 q = m_LocalRotation * Vector3.Scale(m_LocalScale, v);
            return m_Parent == null ? q : m_Parent.TransformVector(q);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 q = m_Parent == null ? v : m_Parent.InverseTransformVector(v);
            return DivideByScale(Quaternion.Inverse(m_LocalRotation) * q, m_LocalScale);
        }

        private static Vector3 DivideByScale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        // ---- movement ----
        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position = position + translation;
            else position = position + TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            if (relativeTo != null) position = position + relativeTo.TransformDirection(translation);
            else position = position + translation;
        }

        public void Translate(float x, float y, float z, Transform relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // ---- hierarchy ----
        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == (object)m_Parent) return;
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("SetParent: cannot make a transform a child of itself or of its own child.");
                return;
            }
            GameObject go = gameObject;
            bool wasActive = go != null && go.activeInHierarchy;
            Vector3 wp = position;
            Quaternion wr = rotation;
            Vector3 ws = lossyScale;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(this);
                if (go != null && p.gameObject != null && !go.m_IsAsset)
                {
                    if (p.gameObject.m_IsAsset) EngineLoop.MakeAssetChild(go);
                    else go.MoveToScene(p.gameObject.m_SceneHandle);
                }
            }
            if (worldPositionStays)
            {
                rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                // World scale is restored by dividing axis by axis by the rotation-blind
                // lossyScale. Under a rotated child of a non-uniformly scaled parent, the kept
                // local scale can therefore differ from Unity's.
                m_LocalScale = DivideByScale(ws, ps);
                position = wp;
            }
            hasChanged = true;
            if (go != null && !m_Destroyed)
            {
                bool nowActive = go.activeInHierarchy;
                if (wasActive != nowActive) EngineLoop.PropagateActivation(go, nowActive);
            }
        }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            string[] parts = n.Split('/');
            Transform cur = this;
            foreach (string part in parts)
            {
                if (part.Length == 0) continue;
                Transform next = null;
                if (part == "..") next = cur.m_Parent;
                else
                    foreach (Transform c in cur.m_Children)
                        if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        [Obsolete("use Find")]
        public Transform FindChild(string n) { return Find(n); }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public bool IsChildOf(Transform parent)
        {
            if (parent == null) return false;
            for (Transform t = this; t != null; t = t.m_Parent)
                if ((object)t == (object)parent) return true;
            return false;
        }

        public int GetSiblingIndex()
        {
            if (m_Parent != null) return m_Parent.m_Children.IndexOf(this);
            return EngineLoop.RootSiblingIndex(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) { EngineLoop.SetRootSiblingIndex(this, index); return; }
            List<Transform> list = m_Parent.m_Children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void DetachChildren()
        {
            foreach (Transform c in m_Children.ToArray()) c.SetParent(null, true);
        }

        public IEnumerator GetEnumerator()
        {
            // This enumerates a copy of the children, so reparenting or destroying them inside a
            // foreach still visits each original child once. Unity's enumerator walks the live
            // list by index, so it can skip children there.
            return m_Children.ToArray().GetEnumerator();
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }
}
