// Stand-in for the Unity engine (UnityEngine.Rigidbody): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> All = new List<Rigidbody>();
        internal Vector3 forceAccum, accelAccum, torqueAccum;
        internal Vector3? movePosition; internal Quaternion? moveRotation;
        internal bool sleeping;
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float drag { get => linearDamping; set => linearDamping = value; }
        public float angularDrag { get => angularDamping; set => angularDamping = value; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public bool freezeRotation { get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e10f;
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        Vector3 velocityField, angularField;
        public Vector3 linearVelocity { get => velocityField; set { velocityField = value; if (value != Vector3.zero) sleeping = false; } }
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        public Vector3 angularVelocity { get => angularField; set { angularField = value; if (value != Vector3.zero) sleeping = false; } }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        internal bool registered;
        internal override void OnCloned() { registered = false; }
        internal override void RefreshActive() { if (!registered && !destroyed) { registered = true; All.Add(this); } }
        internal override void OnDestroying(bool wasActive) { registered = false; All.Remove(this); }
        internal bool Simulated => Alive(this) && go.activeInHierarchy;

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: forceAccum += force; break;
                case ForceMode.Acceleration: accelAccum += force; break;
                case ForceMode.Impulse: velocityField += force / Mathf.Max(mass, 1e-6f); break;
                case ForceMode.VelocityChange: velocityField += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            sleeping = false;
            if (mode == ForceMode.VelocityChange) angularField += torque;
            else if (mode == ForceMode.Impulse) angularField += torque / Mathf.Max(mass, 1e-6f);
            else torqueAccum += mode == ForceMode.Acceleration ? torque * mass : torque;
        }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var from = explosionPosition - Vector3.up * upwardsModifier; var d = worldCenterOfMass - from; float dist = d.magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float falloff = explosionRadius > 0 ? 1f - dist / explosionRadius : 1f;
            AddForce((dist > 1e-5f ? d / dist : Vector3.up) * explosionForce * falloff, mode);
        }
        public void MovePosition(Vector3 position) { movePosition = position; sleeping = false; }
        public void MoveRotation(Quaternion rot) { moveRotation = rot; sleeping = false; }
        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocityField + Vector3.Cross(angularField, worldPoint - worldCenterOfMass);
        public void Sleep() { sleeping = true; velocityField = angularField = Vector3.zero; }
        public void WakeUp() => sleeping = false;
        public bool IsSleeping() => sleeping;
        public void ResetInertiaTensor() { }
        public void ResetCenterOfMass() => centerOfMass = Vector3.zero;
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.SweepBody(this, direction.normalized, maxDistance, q, out hitInfo);
    }
}
