// Stand-in for the Unity engine (UnityEngine): Camera, keeps its settings; screen/world conversions from transform and fov. Renders nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        readonly List<KeyValuePair<CameraEvent, CommandBuffer>> m_CommandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        internal Shader replacementShader { get; private set; }

        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth(), h = TargetHeight();
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
            set
            {
                float w = TargetWidth(), h = TargetHeight();
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        float m_Aspect = -1f;
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_Aspect = value; }
        }

        float TargetWidth()
        {
            if ((object)targetTexture != null && targetTexture) return Math.Max(1, targetTexture.width);
            return Math.Max(1, Screen.width);
        }
        float TargetHeight()
        {
            if ((object)targetTexture != null && targetTexture) return Math.Max(1, targetTexture.height);
            return Math.Max(1, Screen.height);
        }

        // ---- cameras of the scene ----
        static List<Camera> Enabled()
        {
            List<Camera> list = new List<Camera>();
            foreach (Object o in FindObjectsOfType(typeof(Camera)))
            {
                Camera c = o as Camera;
                if (c != null && c.isActiveAndEnabled) list.Add(c);
            }
            return list;
        }

        public static Camera main
        {
            get
            {
                foreach (Camera c in Enabled())
                    if (c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public static Camera current { get { return null; } }

        public static Camera[] allCameras { get { return Enabled().ToArray(); } }
        public static int allCamerasCount { get { return Enabled().Count; } }

        // ---- rendering (nothing drawn) ----
        public void Render() { }
        public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            m_CommandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            m_CommandBuffers.Remove(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        }
        public void RemoveAllCommandBuffers() { m_CommandBuffers.Clear(); }

        // ---- conversions ----
        Vector3 CamPos { get { return transform != null ? transform.position : Vector3.zero; } }
        Quaternion CamRot { get { return transform != null ? transform.rotation : Quaternion.identity; } }

        void HalfExtents(float distance, out float halfW, out float halfH)
        {
            if (orthographic) halfH = orthographicSize;
            else halfH = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
            halfW = halfH * aspect;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfW, halfH;
            HalfExtents(position.z, out halfW, out halfH);
            Vector3 local = new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z);
            return CamPos + CamRot * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(CamRot) * (position - CamPos);
            float z = local.z;
            float halfW, halfH;
            HalfExtents(orthographic ? 1f : Mathf.Abs(z), out halfW, out halfH);
            if (halfW == 0f || halfH == 0f) return new Vector3(0.5f, 0.5f, z);
            float vx = local.x / halfW, vy = local.y / halfH;
            if (!orthographic && z < 0f) { vx = -vx; vy = -vy; }
            return new Vector3((vx + 1f) * 0.5f, (vy + 1f) * 0.5f, z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, CamRot * Vector3.forward);
            return new Ray(near, near - CamPos);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
