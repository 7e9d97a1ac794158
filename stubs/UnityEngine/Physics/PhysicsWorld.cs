// Stand-in for the Unity engine (the physics simulation): a small, plain integrator so RogueGolf runs without the engine; nothing is rendered.
// Bodies: gravity, forces, damping, constraints; each body collider is treated as a sphere (box: its smallest half-extent; capsule: its segment)
// that is swept against other colliders, pushed out of overlaps and bounced/slowed with the combined physics materials.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Runs one physics step per Simulate call and answers casts and overlaps against Collider.All.
    /// AutoStep does this only when simulationMode is FixedUpdate. In each step, kinematic bodies
    /// jump to their MovePosition and MoveRotation targets. Awake dynamic bodies are integrated and
    /// resolved in Integrate. Every body's accumulated forces and pending moves are cleared, and
    /// trigger overlaps of its colliders are collected. Dispatch then compares this step's contact
    /// and trigger sets with the ones kept from the previous step, which gives Enter, Stay and Exit
    /// messages.
    /// </summary>
    static class PhysicsWorld
    {
        internal static readonly bool[,] layerIgnore = new bool[32, 32];
        static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();
        static Dictionary<(Collider, Collider), Hit> contacts = new Dictionary<(Collider, Collider), Hit>();
        static HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>();
        const float Skin = 0.001f;

        struct Hit { public Collider self, other; public Vector3 point, normal, relVel; public float depth; }

        internal static void Clear() { contacts.Clear(); triggers.Clear(); ignoredPairs.Clear(); Array.Clear(layerIgnore, 0, layerIgnore.Length); }
        internal static void Forget(Collider c)
        {
            foreach (var k in contacts.Keys.Where(k => k.Item1 == c || k.Item2 == c).ToList()) contacts.Remove(k);
            triggers.RemoveWhere(k => k.Item1 == c || k.Item2 == c);
        }
        static (int, int) Key(Collider a, Collider b) { int x = a.GetInstanceID(), y = b.GetInstanceID(); return x < y ? (x, y) : (y, x); }
        internal static bool Ignored(Collider a, Collider b) => ignoredPairs.Contains(Key(a, b)) || layerIgnore[a.gameObject.layer & 31, b.gameObject.layer & 31];

        internal static void AutoStep(float dt) { if (Physics.simulationMode == SimulationMode.FixedUpdate) Simulate(dt); }

        // ---------- geometry helpers ----------
        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a; float len = Vector3.Dot(ab, ab);
            return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }
        internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap); if (d1 <= 0 && d2 <= 0) return a;
            var bp = p - b; float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp); if (d3 >= 0 && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2; if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            var cp = p - c; float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp); if (d6 >= 0 && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6; if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4; if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
            float den = 1f / (va + vb + vc); return a + ab * (vb * den) + ac * (vc * den);
        }
        internal static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0; Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2); float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-10f) return false;
            float inv = 1f / det; var s = o - a; float u = Vector3.Dot(s, p) * inv; if (u < 0 || u > 1) return false;
            var q = Vector3.Cross(s, e1); float v = Vector3.Dot(d, q) * inv; if (v < 0 || u + v > 1) return false;
            t = Vector3.Dot(e2, q) * inv; return t >= 0;
        }
        internal static Vector3[] Samples(Vector3 a, Vector3 b, float r)
        {
            int n = Math.Max(1, Mathf.CeilToInt((b - a).magnitude / Math.Max(r * 0.5f, 0.01f)));
            var pts = new Vector3[n + 1]; for (int i = 0; i <= n; i++) pts[i] = Vector3.Lerp(a, b, i / (float)n); return pts;
        }
        // A body collider as one or more spheres (world centre, radius).
        static IEnumerable<(Vector3 c, float r)> Spheres(Collider col)
        {
            switch (col)
            {
                case SphereCollider s: yield return (s.WorldCenter, s.WorldRadius); break;
                case CapsuleCollider cap: cap.Segment(out var a, out var b, out var r); foreach (var p in Samples(a, b, r)) yield return (p, r); break;
                case BoxCollider box: { var e = col.bounds.extents; yield return (col.bounds.center, Math.Max(0.001f, Math.Min(e.x, Math.Min(e.y, e.z)))); break; }
                default: { var bb = col.bounds; var e = bb.extents; yield return (bb.center, Math.Max(0.001f, Math.Min(e.x, Math.Min(e.y, e.z)))); break; }
            }
        }
        static bool Overlaps(Collider self, Collider other, out Hit hit)
        {
            hit = default; bool any = false;
            foreach (var (c, r) in Spheres(self))
                if (other.Contact(c, r, out var p, out var n, out var d) && (!any || d > hit.depth)) { hit = new Hit { self = self, other = other, point = p, normal = n, depth = d }; any = true; }
            return any;
        }

        // ---------- queries ----------
        internal static bool Passes(Collider c, int mask, QueryTriggerInteraction q)
        {
            if (!c.Active || (mask & (1 << (c.gameObject.layer & 31))) == 0) return false;
            if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || q == QueryTriggerInteraction.UseGlobal && !Physics.queriesHitTriggers)) return false;
            return true;
        }
        internal static IEnumerable<RaycastHit> Casts(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction q, bool includeInitial)
        {
            var dir = direction.normalized; if (dir == Vector3.zero) yield break;
            // Unlike Unity, which casts to any distance including infinity, this stub limits every
            // cast to 1e6 units.
            if (float.IsInfinity(maxDistance) || maxDistance > 1e6f) maxDistance = 1e6f;
            foreach (var c in Collider.All.ToArray())
            {
                if (!Passes(c, mask, q)) continue;
                bool startsInside = !(c is MeshCollider) && !(c is TerrainCollider) && c.Contact(origin, Math.Max(radius, 1e-4f), out _, out _, out _);
                if (startsInside)
                {
                    if (includeInitial && radius > 0) yield return new RaycastHit { hitCollider = c, point = Vector3.zero, normal = -dir, distance = 0 };
                    continue;
                }
                if (c.Cast(origin, dir, radius, maxDistance, out var hit))
                {
                    if (hit.distance <= 0 && radius > 0 && !includeInitial) continue;
                    yield return hit;
                }
            }
        }
        internal static IEnumerable<Collider> Overlap(Vector3[] centres, float radius, int mask, QueryTriggerInteraction q)
        {
            foreach (var c in Collider.All.ToArray())
                if (Passes(c, mask, q) && centres.Any(p => c.Contact(p, radius, out _, out _, out _))) yield return c;
        }

        // ---------- simulation ----------
        internal static void Simulate(float dt)
        {
            if (dt <= 0) return;
            var colliders = Collider.All.Where(c => c.Active).ToList();
            var owner = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            var frameContacts = new Dictionary<(Collider, Collider), Hit>();
            var frameTriggers = new HashSet<(Collider, Collider)>();
            foreach (var body in Rigidbody.All.ToArray())
            {
                if (!body.Simulated) continue;
                var own = colliders.Where(c => owner[c] == body).ToList();
                if (body.isKinematic)
                {
                    if (body.movePosition.HasValue) body.position = body.movePosition.Value;
                    if (body.moveRotation.HasValue) body.rotation = body.moveRotation.Value;
                }
                else if (!body.sleeping) Integrate(body, own, colliders, owner, dt, frameContacts);
                body.movePosition = null; body.moveRotation = null; body.forceAccum = body.accelAccum = body.torqueAccum = Vector3.zero;
                foreach (var a in own)
                    foreach (var b in colliders)
                    {
                        if (a == b || owner[b] == body || !(a.isTrigger || b.isTrigger) || Ignored(a, b)) continue;
                        if (!a.bounds.Intersects(b.bounds) || !Overlaps(a, b, out _)) continue;
                        frameTriggers.Add(Order(a, b));
                    }
            }
            Dispatch(frameContacts, frameTriggers);
        }
        static (Collider, Collider) Order(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        static void Integrate(Rigidbody body, List<Collider> own, List<Collider> colliders, Dictionary<Collider, Rigidbody> owner, float dt, Dictionary<(Collider, Collider), Hit> frameContacts)
        {
            float mass = Math.Max(body.mass, 1e-6f);
            var v = body.linearVelocity;
            v += ((body.useGravity ? Physics.gravity : Vector3.zero) + body.accelAccum + body.forceAccum / mass) * dt;
            // Torque is divided by mass, not by an inertia tensor as in Unity, so a body's shape
            // and size do not affect its spin response.
            var w = body.angularVelocity + body.torqueAccum / mass * dt;
            v *= 1f / (1f + body.linearDamping * dt); w *= 1f / (1f + body.angularDamping * dt);
            if (w.magnitude > body.maxAngularVelocity) w = w.normalized * body.maxAngularVelocity;
            var k = body.constraints;
            if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0; if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0; if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0; if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0; if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;
            body.linearVelocity = v; body.angularVelocity = w;
            if (body.movePosition.HasValue) body.position = body.movePosition.Value;
            if (body.moveRotation.HasValue) body.rotation = body.moveRotation.Value;

            var solid = own.Where(c => !c.isTrigger && body.detectCollisions).ToList();
            var others = colliders.Where(c => !c.isTrigger && owner[c] != body && solid.Any(s => !Ignored(s, c))).ToList();
            var hits = new List<Hit>();
            // Sweep the move so fast small bodies do not pass through thin colliders; on a hit the body stops a skin off
            // the surface and the rest of the move slides along it (up to three surfaces per step).
            var move = v * dt;
            for (int pass = 0; pass < 3 && move.sqrMagnitude > 1e-14f; pass++)
            {
                float dist = move.magnitude; var dir = move / dist; float allowed = dist; Hit first = default; bool blocked = false;
                foreach (var s in solid)
                    foreach (var (c, r) in Spheres(s))
                        foreach (var o in others)
                        {
                            if (Ignored(s, o) || o.Contact(c, r, out _, out _, out _)) continue;
                            if (o.Cast(c, dir, r, allowed, out var h) && h.distance < allowed)
                            { allowed = h.distance; first = new Hit { self = s, other = o, point = h.point, normal = h.normal }; blocked = true; }
                        }
                if (!blocked) { body.position += move; break; }
                body.position += dir * allowed + first.normal * Skin;
                if (!hits.Any(x => x.self == first.self && x.other == first.other)) hits.Add(first);
                var rest = dir * (dist - allowed);
                move = rest - first.normal * Math.Min(0, Vector3.Dot(rest, first.normal));
            }
            if (w.sqrMagnitude > 1e-12f) body.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * body.rotation;
            foreach (var s in solid)
                foreach (var o in others)
                    if (!Ignored(s, o) && s.bounds.Intersects(Expand(o.bounds)) && Overlaps(s, o, out var h) && !hits.Any(x => x.self == s && x.other == o)) hits.Add(h);
            if (hits.Count == 0) return;

            // Contact modification (materials per contact) before the response, as the engine offers it.
            var pairs = hits.Select(h => new ModifiableContactPair.Data
            {
                a = h.self, b = h.other, points = new[] { h.point }, normals = new[] { h.normal }, separations = new[] { -h.depth },
                bounce = new[] { PhysicsMaterial.Combine(h.self.Mat.bounciness, h.self.Mat.bounceCombine, h.other.Mat.bounciness, h.other.Mat.bounceCombine) },
                staticFriction = new[] { PhysicsMaterial.Combine(h.self.Mat.staticFriction, h.self.Mat.frictionCombine, h.other.Mat.staticFriction, h.other.Mat.frictionCombine) },
                dynamicFriction = new[] { PhysicsMaterial.Combine(h.self.Mat.dynamicFriction, h.self.Mat.frictionCombine, h.other.Mat.dynamicFriction, h.other.Mat.frictionCombine) },
                ignored = new bool[1]
            }).ToArray();
            var modifiable = pairs.Where(p => p.a.hasModifiableContacts || p.b.hasModifiableContacts).Select(p => new ModifiableContactPair(p)).ToArray();
            if (modifiable.Length > 0 && Physics.HasContactModify) Physics.RaiseContactModify(new NativeArray<ModifiableContactPair>(modifiable, Allocator.Temp));

            // Each colliding pair gets a single contact point, unlike Unity, which can report
            // several points per pair, for example a box resting flat on the ground.
            for (int i = 0; i < hits.Count; i++)
            {
                var h = hits[i]; var data = pairs[i];
                // The ModifiableContactPair in this stub has no IgnoreContact, so this flag always
                // stays false, whereas Unity lets a contact-modify handler drop contacts.
                if (data.ignored[0]) continue;
                var n = data.normals[0]; var otherBody = owner[h.other];
                bool dynamicOther = otherBody != null && !otherBody.isKinematic && otherBody.Simulated;
                var vOther = otherBody != null ? otherBody.linearVelocity : Vector3.zero;
                float m2 = dynamicOther ? Math.Max(otherBody.mass, 1e-6f) : float.PositiveInfinity;
                float share = dynamicOther ? m2 / (mass + m2) : 1f;
                if (h.depth > 0) { body.position += n * (h.depth * share); if (dynamicOther) otherBody.position -= n * (h.depth * (1 - share)); }
                v = body.linearVelocity; w = body.angularVelocity;
                var rel = v - vOther; float vn = Vector3.Dot(rel, n);
                h.relVel = vOther - v;
                float invM = 1f / mass + (dynamicOther ? 1f / m2 : 0f);
                // Normal impulse: an impact bounces by the material; a resting contact carries the weight for this step.
                float e = -vn > Physics.bounceThreshold ? data.bounce[0] : 0f;
                float jn = vn < 0 ? -(1 + e) * vn / invM : Math.Max(0, -Vector3.Dot(Physics.gravity, n)) * dt / invM;
                var vt = rel - n * vn;
                // A free sphere rolls: friction acts on the slip of its contact point and turns it into spin (solid sphere, I = 2/5 m r^2).
                float rad = h.self is SphereCollider sc ? sc.WorldRadius : 0;
                bool rolls = rad > 0 && (k & RigidbodyConstraints.FreezeRotation) == 0;
                var slip = rolls ? vt + Vector3.Cross(w, -n * rad) : vt; float sm = slip.magnitude;
                float mu = sm < 0.01f ? data.staticFriction[0] : data.dynamicFriction[0];
                float jt = sm < 1e-6f ? 0 : Math.Min(sm / (invM + (rolls ? 2.5f / mass : 0)), mu * jn);
                var impulse = n * (vn < 0 ? jn : 0) - (sm < 1e-6f ? Vector3.zero : slip / sm * jt);
                body.linearVelocity = v + impulse / mass;
                if (rolls) body.angularVelocity = w + Vector3.Cross(-n * rad, impulse) * (2.5f / (mass * rad * rad));
                if (dynamicOther) otherBody.linearVelocity = vOther - impulse / m2;
                h.normal = n; h.point = data.points[0];
                frameContacts[Order(h.self, h.other)] = h;
            }
        }
        static Bounds Expand(Bounds b) { b.Expand(0.02f); return b; }

        static void Dispatch(Dictionary<(Collider, Collider), Hit> now, HashSet<(Collider, Collider)> trig)
        {
            foreach (var kv in now) Send(kv.Value, contacts.ContainsKey(kv.Key) ? EngineLoop.Msg.OnCollisionStay : EngineLoop.Msg.OnCollisionEnter);
            foreach (var kv in contacts) if (!now.ContainsKey(kv.Key) && kv.Key.Item1 && kv.Key.Item2) Send(kv.Value, EngineLoop.Msg.OnCollisionExit, true);
            contacts = now;
            foreach (var t in trig) SendTrigger(t, triggers.Contains(t) ? EngineLoop.Msg.OnTriggerStay : EngineLoop.Msg.OnTriggerEnter);
            foreach (var t in triggers) if (!trig.Contains(t) && t.Item1 && t.Item2) SendTrigger(t, EngineLoop.Msg.OnTriggerExit);
            triggers = trig;
        }
        static void Send(Hit h, EngineLoop.Msg msg, bool exit = false)
        {
            var toSelf = new Collision { otherCollider = h.other, relVel = h.relVel, contactList = exit ? Array.Empty<ContactPoint>() : new[] { new ContactPoint { p = h.point, n = h.normal, self = h.self, other = h.other, sep = -h.depth } } };
            var toOther = new Collision { otherCollider = h.self, relVel = -h.relVel, contactList = exit ? Array.Empty<ContactPoint>() : new[] { new ContactPoint { p = h.point, n = -h.normal, self = h.other, other = h.self, sep = -h.depth } } };
            Deliver(h.self, msg, toSelf); Deliver(h.other, msg, toOther);
        }
        static void SendTrigger((Collider a, Collider b) t, EngineLoop.Msg msg) { Deliver(t.a, msg, t.b); Deliver(t.b, msg, t.a); }
        // Collision and trigger messages go to the collider's object and to its rigidbody's object (disabled behaviours included, as in the engine).
        static void Deliver(Collider c, EngineLoop.Msg msg, object arg)
        {
            if (!Object.Alive(c)) return;
            var targets = new List<GameObject> { c.gameObject };
            var rb = c.attachedRigidbody; if (rb != null && rb.gameObject != c.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var comp in go.components.ToArray())
                    if (comp is MonoBehaviour mb && Object.Alive(mb) && mb.awoken) EngineLoop.Send(mb, msg, arg);
        }
    }
}
