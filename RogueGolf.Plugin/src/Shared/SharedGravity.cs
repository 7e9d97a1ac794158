/*
 * Scales Unity's Physics.gravity by a value resolved from ordinary contributions and timed,
 * prioritized overrides keyed by source. Each mutator updates the resolver, then calls Apply,
 * which writes baseline times the resolved value while owned and releases ownership once no
 * override wins and the underlying value is 1.
 */
using RogueGolf.Shared.Physics;
using UnityEngine;
using Mirror;

namespace RogueGolf.Shared
{
    /// <summary>
    /// Single owner of Physics.gravity. GravityResolver receives ordinary contributions
    /// through SetOrdinary keys and total overrides through Override/Remove. While owned,
    /// Physics.gravity is the baseline vector scaled by the resolved value.
    /// </summary>
    internal sealed class SharedGravity
    {
        internal readonly GravityResolver Resolver = new GravityResolver();
        private Vector3 baseline;
        /// <summary>
        /// While true, Apply writes Physics.gravity and Base reports the stored baseline.
        /// </summary>
        private bool owned;

        internal bool TotalOverride => Resolver.Winner(NetworkTime.time) != null;
        internal float Effective => Resolver.Resolve(NetworkTime.time);
        internal Vector3 Base => owned ? baseline : UnityEngine.Physics.gravity;

        internal void SetUnderlying(Vector3 baseVector, float combined)
        {
            if (!owned) { baseline = UnityEngine.Physics.gravity; owned = true; }
            baseline = baseVector;
            Resolver.SetOrdinary("modifiers.combined", combined);
            Apply();
        }

        internal void Override(string source, float total, int priority, double until)
        {
            // The first override captures live gravity as baseline, so (0,-9.81,0) with total 2
            // becomes (0,-19.62,0).
            if (!owned) { baseline = UnityEngine.Physics.gravity; owned = true; }
            Resolver.SetOverride(source, total, priority, until);
            Apply();
        }

        internal void Remove(string source)
        {
            Resolver.RemoveOverride(source);
            Apply();
        }

        internal void ClearModifiers()
        {
            Resolver.RemoveOrdinary("modifiers.combined");
            Apply();
        }

        internal void Apply()
        {
            Resolver.Expire(NetworkTime.time);
            // Expiry runs even when not owned, dropping stale overrides.
            if (!owned) return;
            UnityEngine.Physics.gravity = baseline * Effective;
            // Release leaves Physics.gravity at its last written vector, which the next Override
            // captures.
            if (!TotalOverride && Resolver.Underlying == 1f) owned = false;
        }

        internal string Inspect() => "=== EFFECTIVE GRAVITY STATE ===\nBase vector: " + Base + "\n" + Resolver.Inspect(NetworkTime.time) + "\nActual Physics.gravity: " + UnityEngine.Physics.gravity;
    }
}
