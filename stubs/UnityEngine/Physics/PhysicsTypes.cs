// Stand-in for the Unity engine (physics value types: RaycastHit, Collision, ContactPoint, PhysicsMaterial, enums): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Value types and enums that carry query and contact results; the enum values and material
    /// defaults match Unity's, and PhysicsMaterial.Combine uses whichever of the two materials'
    /// combine modes has the higher priority.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum PhysicsMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }
        public float bounciness { get; set; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public PhysicsMaterialCombine frictionCombine { get; set; }
        public PhysicsMaterialCombine bounceCombine { get; set; }
        internal static readonly PhysicsMaterial Default = new PhysicsMaterial("Default");
        internal static float Combine(float a, PhysicsMaterialCombine ma, float b, PhysicsMaterialCombine mb)
        {
            switch (Rank(ma) >= Rank(mb) ? ma : mb)
            {
                case PhysicsMaterialCombine.Maximum: return Math.Max(a, b);
                case PhysicsMaterialCombine.Multiply: return a * b;
                case PhysicsMaterialCombine.Minimum: return Math.Min(a, b);
                default: return (a + b) * 0.5f;
            }
        }
        // Priority: Maximum > Multiply > Minimum > Average.
        static int Rank(PhysicsMaterialCombine m) => m == PhysicsMaterialCombine.Maximum ? 3 : m == PhysicsMaterialCombine.Multiply ? 2 : m == PhysicsMaterialCombine.Minimum ? 1 : 0;
    }

    public struct RaycastHit
    {
        internal Collider hitCollider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; internal set; }
        public Collider collider => hitCollider;
        public Rigidbody rigidbody => hitCollider != null ? hitCollider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        /// <summary>
        /// Unity's ContactPoint also exposes separation, impulse, thisCollider and otherCollider;
        /// this stub stores them but makes only point and normal public.
        /// </summary>
        internal Vector3 p, n; internal Collider self, other; internal float sep; internal Vector3 imp;
        public Vector3 point => p;
        public Vector3 normal => n;
    }

    public class Collision
    {
        internal Collider otherCollider;
        internal ContactPoint[] contactList = Array.Empty<ContactPoint>();
        internal Vector3 relVel, imp;
        public Collider collider => otherCollider;
        public Vector3 relativeVelocity => relVel;
        public int contactCount => contactList.Length;
        public ContactPoint GetContact(int index) => contactList[index];
    }

    public struct PhysicsScene
    {
    }

    // Contact modification: a value that refers to shared contact data, so changes made through a copy stick (as in the engine).
    public struct ModifiableContactPair
    {
        internal sealed class Data
        {
            public Collider a, b; public Vector3[] points, normals; public float[] separations, bounce, staticFriction, dynamicFriction; public bool[] ignored;
        }
        internal Data data;
        internal ModifiableContactPair(Data d) { data = d; }
        public int colliderInstanceID => data.a.GetInstanceID();
        public int otherColliderInstanceID => data.b.GetInstanceID();
        public Vector3 position => data.a.transform.position;
        public int contactCount => data.points.Length;
        public float GetBounciness(int i) => data.bounce[i];
        public void SetBounciness(int i, float v) => data.bounce[i] = v;
        public float GetStaticFriction(int i) => data.staticFriction[i];
        public void SetStaticFriction(int i, float v) => data.staticFriction[i] = v;
        public float GetDynamicFriction(int i) => data.dynamicFriction[i];
        public void SetDynamicFriction(int i, float v) => data.dynamicFriction[i] = v;
    }
}
