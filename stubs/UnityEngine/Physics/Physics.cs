// Stand-in for the Unity engine (UnityEngine.Physics queries and settings): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace UnityEngine
{
    public enum SimulationMode { FixedUpdate, Update, Script }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        static Vector3 g = new Vector3(0, -9.81f, 0);
        public static Vector3 gravity { get => g; set => g = value; }
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSyncTransforms { get; set; }
        public static float bounceThreshold { get; set; } = 2f;
        public static float defaultContactOffset { get; set; } = 0.01f;
        public static float sleepThreshold { get; set; } = 0.005f;
        public static int defaultSolverIterations { get; set; } = 6;
        public static SimulationMode simulationMode { get; set; } = SimulationMode.FixedUpdate;
        public static PhysicsScene defaultPhysicsScene => new PhysicsScene();
        public static event Action<PhysicsScene, NativeArray<ModifiableContactPair>> ContactModifyEvent;
        public static event Action<PhysicsScene, NativeArray<ModifiableContactPair>> ContactModifyEventCCD;
        internal static void RaiseContactModify(NativeArray<ModifiableContactPair> pairs) { ContactModifyEvent?.Invoke(new PhysicsScene(), pairs); }
        internal static bool HasContactModify => ContactModifyEvent != null;

        // Transforms and bodies are the same data in the stand-in, so there is nothing to sync.
        public static void SyncTransforms() { }
        public static void Simulate(float step) => PhysicsWorld.Simulate(step);
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) => PhysicsWorld.IgnorePair(a, b, ignore);
        public static bool GetIgnoreCollision(Collider a, Collider b) => PhysicsWorld.Ignored(a, b);
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true) { PhysicsWorld.layerIgnore[a, b] = PhysicsWorld.layerIgnore[b, a] = ignore; }
        public static bool GetIgnoreLayerCollision(int a, int b) => PhysicsWorld.layerIgnore[a, b];

        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _, float.PositiveInfinity);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, float.PositiveInfinity);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default; var best = PhysicsWorld.Casts(origin, direction, 0, maxDistance, layerMask, q, false).OrderBy(h => h.distance).FirstOrDefault();
            if (best.collider == null) return false; hitInfo = best; return true;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Casts(origin, direction, 0, maxDistance, layerMask, q, false).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, q);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(RaycastAll(origin, direction, maxDistance, layerMask, q), results);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Linecast(start, end, out _, layerMask, q);

        // A single sphere cast skips colliders the sphere already overlaps at the start (as the engine does); the All/NonAlloc forms report them at distance 0.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default; var best = PhysicsWorld.Casts(origin, direction, radius, maxDistance, layerMask, q, false).OrderBy(h => h.distance).FirstOrDefault();
            if (best.collider == null) return false; hitInfo = best; return true;
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Casts(origin, direction, radius, maxDistance, layerMask, q, true).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, q);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(SphereCastAll(origin, radius, direction, maxDistance, layerMask, q), results);
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => SphereCastNonAlloc(ray.origin, radius, ray.direction, results, maxDistance, layerMask, q);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Overlap(new[] { position }, radius, layerMask, q).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapSphere(position, radius, layerMask, q), results);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => OverlapSphere(position, radius, layerMask, q).Length > 0;
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Overlap(PhysicsWorld.Samples(point0, point1, radius), radius, layerMask, q).ToArray();
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapCapsule(point0, point1, radius, layerMask, q), results);
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => OverlapCapsule(start, end, radius, layerMask, q).Length > 0;
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Bounds(center, halfExtents * 2);
            return Collider.All.Where(c => PhysicsWorld.Passes(c, layerMask, q) && c.bounds.Intersects(box)).ToArray();
        }
        static int Fill<T>(T[] found, T[] results) { int n = Math.Min(found.Length, results.Length); Array.Copy(found, results, n); return n; }
    }
}
