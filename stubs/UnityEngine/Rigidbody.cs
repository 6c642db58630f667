// Stand-in for the Unity engine (UnityEngine): Rigidbody; a non-kinematic body moves by its velocity, gravity and the forces added (no collision response).
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 position
        {
            get { return transform != null ? transform.position : Vector3.zero; }
            set { if (transform != null) transform.position = value; }
        }
        public Quaternion rotation
        {
            get { return transform != null ? transform.rotation : Quaternion.identity; }
            set { if (transform != null) transform.rotation = value; }
        }

        // Forces added since the last physics step; the step turns them into velocity.
        internal Vector3 accumulatedForce { get; private set; }
        internal Vector3 accumulatedTorque { get; private set; }

        internal void Move(float dt, Vector3 gravity)
        {
            Vector3 v = velocity + (accumulatedForce / (mass > 0f ? mass : 1f) + (useGravity ? gravity : Vector3.zero)) * dt;
            velocity = v * Mathf.Clamp01(1f - drag * dt);
            angularVelocity += accumulatedTorque / (mass > 0f ? mass : 1f) * dt;
            accumulatedForce = accumulatedTorque = Vector3.zero;
            position += velocity * dt;
            if (angularVelocity != Vector3.zero) rotation = Quaternion.Euler(angularVelocity * (Mathf.Rad2Deg * dt)) * rotation;
        }

        /// <summary>
        /// The position argument is ignored and only the linear force is added. Unity also adds the
        /// torque that the force's offset from the centre of mass produces.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position) { accumulatedForce += force; }
        public void AddTorque(Vector3 torque) { accumulatedTorque += torque; }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 d = position - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            accumulatedForce += (dist > 0f ? d / dist : Vector3.up) * explosionForce * falloff;
        }
    }
}
