/*
 * Spawns one of the game's native thunderstorms on the server, placed on a targetable surface
 * beneath a requested position. The storm is wrapped in a Lease that tracks the storm and its
 * lightning strikes so they can be removed together. Spawn snapshots the existing network objects
 * and the manager's storm children, calls the native factory, and picks out the new storm by
 * difference. On any failure it destroys whatever appeared and rethrows. Lease exposes the
 * IWorldHazard surface: Observe refreshes tracked strikes, Alive reports remaining objects, and
 * Stop destroys them.
 */
using System;
using System.Linq;
using Mirror;
using RogueGolf.Core;
using UnityEngine;

namespace RogueGolf.Plugin;

internal sealed class ThunderstormAdapter
{
    /// <summary>
    /// Returns the aim points of every active storm in the scene, not only those spawned here.
    /// </summary>
    internal static Vector3[] ActiveCenters => UnityEngine.Object.FindObjectsByType<Thunderstorm>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Select(s => s.NetworkaimPoint).ToArray();
    internal Lease Spawn(Vector3 requestedPosition)
    {
        // Every failed precondition throws InvalidOperationException, so Spawn never returns null.
        if (!NetworkServer.active) throw new InvalidOperationException("Thunder Storm requires server authority.");
        if (!SingletonBehaviour<ThunderstormManager>.HasInstance) throw new InvalidOperationException("Native ThunderstormManager unavailable in this scene.");
        if (!Finite(requestedPosition) || TerrainManager.Terrains == null || TerrainManager.Terrains.Length == 0) throw new InvalidOperationException("Thunder Storm requires a finite position and loaded course terrain.");

        // The ray starts 30 units above the request and runs 130, so it finds surfaces from 30
        // above to 100 below. The storm is then placed at the hit point.
        if (!Physics.Raycast(new Ray(requestedPosition + Vector3.up * 30f, Vector3.down), out RaycastHit terrainHit, 130f, GameManager.LayerSettings.ThunderstormTargetablesMask, QueryTriggerInteraction.Ignore))
            throw new InvalidOperationException("No native thunder target surface below the requested position.");

        // Both snapshots must be taken before the factory call; anything absent from them counts
        // as new.
        var before = new System.Collections.Generic.HashSet<uint>(NetworkServer.spawned.Keys);
        var manager = SingletonBehaviour<ThunderstormManager>.Instance;
        var beforeChildren = new System.Collections.Generic.HashSet<int>(manager.GetComponentsInChildren<Thunderstorm>().Select(s => s.GetInstanceID()));
        Lease lease = null;
        try
        {
            // Produce the networked storm through the game's native factory.
            ThunderstormManager.ServerCreateThunderstorm(terrainHit.point, (PlayerInventory)null, ItemUseId.Invalid);
            Thunderstorm[] created = NetworkServer.spawned
                .Where(p => !before.Contains(p.Key) && p.Value != null)
                .Select(p => p.Value.GetComponent<Thunderstorm>())
                .Where(s => s != null)
                .ToArray();
            // Zero or several new storms both count as failure, and any extras are stopped before
            // throwing.
            if (created.Length != 1)
            {
                foreach (Thunderstorm extra in created) new Lease(extra).Stop();
                throw new InvalidOperationException("Native factory did not create exactly one networked storm.");
            }
            // The lease is assigned before the position check so the catch block can stop it.
            lease = new Lease(created[0]);
            if (!Finite(created[0].NetworkcloudPosition)) throw new InvalidOperationException("Native cloud placement was invalid.");
            return lease;
        }
        catch
        {
            lease?.Stop();
            // This also sweeps manager children missing from the snapshot, catching storms that
            // never showed up in the spawned diff. The bare throw then rethrows the original
            // exception.
            if (manager != null) foreach (Thunderstorm extra in manager.GetComponentsInChildren<Thunderstorm>()) if (!beforeChildren.Contains(extra.GetInstanceID())) new Lease(extra).Stop();
            throw;
        }
    }

    static bool Finite(Vector3 p) => Finite(p.x) && Finite(p.y) && Finite(p.z);
    /// <summary>
    /// Rejects NaN, infinities and any magnitude of 100000 or more; for example, 99999.9 passes and
    /// 100000 fails.
    /// </summary>
    static bool Finite(float n) => !float.IsNaN(n) && !float.IsInfinity(n) && Math.Abs(n) < 100000f;

    internal static string SettingsSummary()
    {
        ItemSettings s = GameManager.ItemSettings;
        return "duration=" + s.ThunderstormDuration + " interval=" + s.ThunderstormMinTimeBetweenLightningStrikes + ".." + s.ThunderstormMaxTimeBetweenLightningStrikes +
            " radius=" + s.ThunderstormRadius + " warning=" + s.ThunderstormLightningStrikeAnticipationDuration + " strikeDespawn=" + s.ThunderstormLightningStrikedPostStrikeDespawnDelay +
            " cloudDespawn=" + s.ThunderstormDespawnDuration;
    }

    internal sealed class Lease : IWorldHazard
    {
        internal readonly Thunderstorm Storm;
        readonly System.Collections.Generic.HashSet<ThunderstormLightningStrike> strikes = new System.Collections.Generic.HashSet<ThunderstormLightningStrike>();
        internal Lease(Thunderstorm storm) { Storm = storm; }
        /// <summary>
        /// Only entries that Unity still considers alive are counted.
        /// </summary>
        internal int StrikeCount => strikes.Count(s => s != null);
        /// <summary>
        /// Remains true after the storm is destroyed for as long as any tracked strike survives.
        /// </summary>
        public bool Alive => Storm != null || StrikeCount > 0;
        public void Observe()
        {
            // One storm can create several networked strikes; they are tracked and removed together.
            strikes.RemoveWhere(s => s == null);
            // Once the storm is gone no new strikes can be matched, but strikes already tracked
            // stay counted.
            if (Storm == null) return;
            foreach (NetworkIdentity id in NetworkServer.spawned.Values) if (id != null && id.TryGetComponent(out ThunderstormLightningStrike strike) && strike.NetworkowningThunderstorm == Storm) strikes.Add(strike);
        }

        public void Stop()
        {
            // Destruction happens only on an active server; otherwise Stop just forgets the
            // tracked strikes. Observe runs first so strikes spawned since the last refresh are
            // removed too.
            if (NetworkServer.active)
            {
                Observe();
                foreach (ThunderstormLightningStrike strike in strikes.ToArray()) if (strike != null) NetworkServer.Destroy(strike.gameObject);
                if (Storm != null) NetworkServer.Destroy(Storm.gameObject);
            }
            strikes.Clear();
        }
    }
}
