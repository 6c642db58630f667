// Stand-in for the Unity engine (UnityEngine): Physics queries; rays tested against enabled colliders' world bounds, nearest first;
// the fixed step moves free bodies (velocity, gravity, forces; no collision response) and reports trigger overlaps.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool queriesHitTriggers { get; set; } = true;

        // ---- Raycast (origin, direction) ----
        public static bool Raycast(Vector3 origin, Vector3 direction)
        {
            RaycastHit h; return Raycast(new Ray(origin, direction), out h, Mathf.Infinity, DefaultRaycastLayers);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            RaycastHit h; return Raycast(new Ray(origin, direction), out h, maxDistance, DefaultRaycastLayers);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            RaycastHit h; return Raycast(new Ray(origin, direction), out h, maxDistance, layerMask);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        // ---- Raycast (Ray) ----
        public static bool Raycast(Ray ray)
        {
            RaycastHit h; return Raycast(ray, out h, Mathf.Infinity, DefaultRaycastLayers);
        }
        public static bool Raycast(Ray ray, float maxDistance)
        {
            RaycastHit h; return Raycast(ray, out h, maxDistance, DefaultRaycastLayers);
        }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask)
        {
            RaycastHit h; return Raycast(ray, out h, maxDistance, layerMask);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = CastAll(ray, maxDistance, layerMask);
            if (hits.Count == 0)
            {
                hitInfo = new RaycastHit();
                return false;
            }
            hitInfo = hits[0];
            return true;
        }

        // ---- RaycastAll ----
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return CastAll(ray, Mathf.Infinity, DefaultRaycastLayers).ToArray();
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            return CastAll(ray, maxDistance, DefaultRaycastLayers).ToArray();
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            return CastAll(ray, maxDistance, layerMask).ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
        {
            return CastAll(new Ray(origin, direction), Mathf.Infinity, DefaultRaycastLayers).ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            return CastAll(new Ray(origin, direction), maxDistance, DefaultRaycastLayers).ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return CastAll(new Ray(origin, direction), maxDistance, layerMask).ToArray();
        }

        // ---- Linecast ----
        public static bool Linecast(Vector3 start, Vector3 end)
        {
            RaycastHit h; return Linecast(start, end, out h, DefaultRaycastLayers);
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
        {
            RaycastHit h; return Linecast(start, end, out h, layerMask);
        }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
        {
            return Linecast(start, end, out hitInfo, DefaultRaycastLayers);
        }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            Vector3 d = end - start;
            return Raycast(new Ray(start, d), out hitInfo, d.magnitude, layerMask);
        }

        // ---- the fixed step ----
        static readonly Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        /// <summary>One physics step, run by the engine after FixedUpdate: non-kinematic bodies move; a trigger
        /// whose world bounds meet another collider's (one of the two on a Rigidbody, not the same one) gets
        /// OnTriggerEnter, OnTriggerStay while they meet and OnTriggerExit after, and so does the other side.</summary>
        internal static void Step(float dt)
        {
            List<Collider> colliders = new List<Collider>();
            bool anyTrigger = false;
            foreach (Object o in EngineLoop.EnumerateLoadedObjects(typeof(Component), false))
            {
                Rigidbody body = o as Rigidbody;
                // Bodies move with no collision response, so they pass through every collider,
                // where Unity's step resolves contacts; gravity is also a fixed constant here
                // rather than Unity's settable Physics.gravity.
                if ((object)body != null && !body.isKinematic) body.Move(dt, s_Gravity);
                Collider c = o as Collider;
                if ((object)c != null && c.enabled) { colliders.Add(c); anyTrigger |= c.isTrigger; }
            }
            HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
            if (anyTrigger)
            {
                foreach (Collider t in colliders)
                {
                    if (!t.isTrigger) continue;
                    Bounds tb = t.ComputeWorldBounds();
                    foreach (Collider c in colliders)
                    {
                        if (c == t || (c.isTrigger && c.GetInstanceID() < t.GetInstanceID())) continue;
                        Bounds cb = c.ComputeWorldBounds();
                        // Touching is judged on axis-aligned world bounds, so spheres, capsules or
                        // meshes whose boxes meet count as touching even where Unity's real shapes
                        // would not.
                        if (!Overlap(tb, cb)) continue;
                        Rigidbody rt = t.attachedRigidbody, rc = c.attachedRigidbody;
                        if (((object)rt == null && (object)rc == null) || ((object)rt != null && rt == rc)) continue;
                        touching.Add((t, c));
                    }
                }
            }
            HashSet<(Collider, Collider)> before = s_Touching;
            s_Touching = touching;
            foreach ((Collider, Collider) pair in touching) Report(pair, before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach ((Collider, Collider) pair in before)
                if (!touching.Contains(pair) && pair.Item1 && pair.Item2) Report(pair, "OnTriggerExit");
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        static void Report((Collider, Collider) pair, string message)
        {
            if (pair.Item1) pair.Item1.gameObject.SendMessage(message, pair.Item2, SendMessageOptions.DontRequireReceiver);
            if (pair.Item1 && pair.Item2) pair.Item2.gameObject.SendMessage(message, pair.Item1, SendMessageOptions.DontRequireReceiver);
        }

        internal static void ResetAll() { s_Touching = new HashSet<(Collider, Collider)>(); }

        // ---- the test itself ----
        static List<RaycastHit> CastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (ray.direction.sqrMagnitude < 1e-12f) return hits;
            // FindObjectsOfType hands back components on active GameObjects only.
            Object[] all = Object.FindObjectsOfType(typeof(Collider));
            foreach (Object o in all)
            {
                Collider c = o as Collider;
                if ((object)c == null || !c || !c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy) continue;
                if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                RaycastHit hit;
                if (RaycastCollider(c, ray, maxDistance, out hit)) hits.Add(hit);
            }
            // RaycastAll results come out nearest first here; Unity gives them in no set order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // A ray starting inside a collider does not hit it (as in Unity).
        internal static bool RaycastCollider(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            // Only the collider's axis-aligned world bounds are tested, so every shape is hit as
            // its bounding box; Unity tests the real shape, which gives other hit points and
            // normals and misses near box corners.
            Bounds b = c.ComputeWorldBounds();
            Vector3 o = ray.origin, dir = ray.direction, mn = b.min, mx = b.max;
            double tmin = double.NegativeInfinity, tmax = double.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                double oi = o[i], di = dir[i], lo = mn[i], hi = mx[i];
                if (Math.Abs(di) < 1e-12)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                double t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                float s = -1f;
                if (t1 > t2) { double t = t1; t1 = t2; t2 = t; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0 || tmax < 0) return false;
            float dist = (float)tmin;
            if (dist > maxDistance) return false;
            Vector3 normal = Vector3.zero;
            normal[axis] = sign;
            hit = new RaycastHit(c, ray.GetPoint(dist), normal, dist);
            return true;
        }
    }
}
