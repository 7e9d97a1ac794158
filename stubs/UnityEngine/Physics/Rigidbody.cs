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
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        /// <summary>
        /// centerOfMass stays at zero here unless it is set, while Unity works it out from the
        /// attached colliders until a value is assigned.
        /// </summary>
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        Vector3 velocityField, angularField;
        public Vector3 linearVelocity { get => velocityField; set { velocityField = value; if (value != Vector3.zero) sleeping = false; } }
        public Vector3 angularVelocity { get => angularField; set { angularField = value; if (value != Vector3.zero) sleeping = false; } }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        internal bool registered;
        internal override void OnCloned() { registered = false; }
        internal override void RefreshActive() { if (!registered && !destroyed) { registered = true; All.Add(this); } }
        internal override void OnDestroying(bool wasActive) { registered = false; All.Remove(this); }
        internal bool Simulated => Alive(this) && go.activeInHierarchy;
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
        public void WakeUp() => sleeping = false;
    }
}
