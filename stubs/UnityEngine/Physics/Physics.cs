// Stand-in for the Unity engine (UnityEngine.Physics queries and settings): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Static query and settings surface that forwards every cast and overlap to PhysicsWorld;
    /// single-hit casts keep the nearest result, and the NonAlloc forms copy as many results as the
    /// caller's array holds and return that count.
    /// </summary>
    public enum SimulationMode { FixedUpdate, Update, Script }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        static Vector3 g = new Vector3(0, -9.81f, 0);
        public static Vector3 gravity { get => g; set => g = value; }
        public static bool queriesHitTriggers { get; set; } = true;
        public static float bounceThreshold { get; set; } = 2f;
        public static SimulationMode simulationMode { get; set; } = SimulationMode.FixedUpdate;
        public static event Action<PhysicsScene, NativeArray<ModifiableContactPair>> ContactModifyEvent;
        internal static void RaiseContactModify(NativeArray<ModifiableContactPair> pairs) { ContactModifyEvent?.Invoke(new PhysicsScene(), pairs); }
        internal static bool HasContactModify => ContactModifyEvent != null;

        // Transforms and bodies are the same data in the stand-in, so there is nothing to sync.
        public static void SyncTransforms() { }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default; var best = PhysicsWorld.Casts(origin, direction, 0, maxDistance, layerMask, q, false).OrderBy(h => h.distance).FirstOrDefault();
            if (best.collider == null) return false; hitInfo = best; return true;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Casts(origin, direction, 0, maxDistance, layerMask, q, false).ToArray();

        // A single sphere cast skips colliders the sphere already overlaps at the start (as the engine does); the All/NonAlloc forms report them at distance 0.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default; var best = PhysicsWorld.Casts(origin, direction, radius, maxDistance, layerMask, q, false).OrderBy(h => h.distance).FirstOrDefault();
            if (best.collider == null) return false; hitInfo = best; return true;
        }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Casts(origin, direction, radius, maxDistance, layerMask, q, true).ToArray();
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(SphereCastAll(origin, radius, direction, maxDistance, layerMask, q), results);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Overlap(new[] { position }, radius, layerMask, q).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapSphere(position, radius, layerMask, q), results);
        /// <summary>
        /// Unlike Unity's exact capsule test, this stub checks spheres of the given radius at
        /// evenly spaced points along the segment, no more than half a radius apart, so the capsule
        /// is approximated by a chain of spheres.
        /// </summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Overlap(PhysicsWorld.Samples(point0, point1, radius), radius, layerMask, q).ToArray();
        static int Fill<T>(T[] found, T[] results) { int n = Math.Min(found.Length, results.Length); Array.Copy(found, results, n); return n; }
    }
}
