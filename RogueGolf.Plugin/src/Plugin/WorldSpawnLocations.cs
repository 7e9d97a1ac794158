/*
 * Picks random ground points for world hazards around scene anchors: greens, players, their balls,
 * item spawners, or points along routes from tees. The constructor scans the scene once, so later
 * changes to those objects are not seen. TryScatter lets WorldSpawnPatterns.ChooseCategory pick a
 * category from the weights, the categories that have anchors, and the last category used. It then
 * makes up to twelve raycast attempts around a random anchor, recording the category only on
 * success.
 */
using System;
using System.Linq;
using RogueGolf.Core;
using UnityEngine;

namespace RogueGolf.Plugin;

internal sealed class WorldSpawnLocations
{
    readonly Vector3[] greens, items, tees;
    /// <summary>
    /// Index of the last successful category, or −1 before any success.
    /// </summary>
    int previous = -1;
    internal WorldSpawnLocations()
    {
        // Use the centre of each green trigger's collider; fall back to the hole positions when none is found.
        greens = Find<GolfHoleGreenTrigger>().Select(g => g.GetComponentInChildren<Collider>()).Where(c => c != null).Select(c => c.bounds.center).ToArray();
        if (greens.Length == 0) greens = Find<GolfHole>().Select(g => g.transform.position).ToArray();
        // Scan the native item spawner objects directly.
        items = Find<ItemSpawner>().Select(i => i.transform.position).ToArray();
        // Active tee platforms serve as the starting points of fairway routes.
        tees = Find<GolfTeeingPlatform>().Where(t => t.IsActive).Select(t => t.transform.position).ToArray();
    }
    static T[] Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

    internal string Summary => "greens=" + greens.Length + " items=" + items.Length + " tees=" + tees.Length;

    internal bool TryScatter(RunRandom random, int[] weights, PlayerInfo[] players, Vector3[] occupied, out Vector3 position, out string category)
    {
        position = default;
        category = "";
        // Players count as anchors only if they are not respawning, are visible and have no match
        // resolution; only those players' balls are used.
        PlayerInfo[] valid = players.Where(p => p != null && !p.Movement.IsRespawning && p.Movement.IsVisible && p.AsGolfer.MatchResolution == PlayerMatchResolution.None).ToArray();
        Vector3[] playerPositions = valid.Select(p => p.transform.position).ToArray();
        Vector3[] ballPositions = valid.Select(p => p.AsGolfer.OwnBall).Where(b => b != null).Select(b => b.transform.position).ToArray();
        // Without active tees, route starts fall back to the valid player positions.
        Vector3[] routeStart = tees.Length > 0 ? tees : playerPositions;
        Vector3[] routeEnd = items.Concat(greens).ToArray();
        // Indices 0–4 are Green, Player, Ball, ItemPoint and FairwayRoute. This order must match
        // the weights and the name array below.
        Vector3[][] categories = { greens, playerPositions, ballPositions, items, routeEnd };
        // A category is available only when it has anchors; the route category also needs a start.
        // A negative result means nothing was available.
        int chosen = RogueGolf.Core.WorldSpawnPatterns.ChooseCategory(random, weights,
            Enumerable.Range(0, 5).Select(i => categories[i].Length > 0 && (i != 4 || routeStart.Length > 0)).ToArray(), previous);
        if (chosen < 0) return false;
        for (int attempt = 0; attempt < 12; attempt++)
        {
            Vector3 anchor = categories[chosen][random.Next(categories[chosen].Length)];
            if (chosen == 4)
            {
                Vector3 start = routeStart[random.Next(routeStart.Length)];
                // The fraction is 0.2 plus the draw divided by 1000000; for example, a draw of
                // 300000 gives 0.5, the route's midpoint.
                anchor = Vector3.Lerp(start, anchor, 0.2f + random.Next(600000) / 1000000f);
            }
            // Scatter radius by category: route 12, item point 8, green 10, player and ball 16.
            float radius = chosen == 4 ? 12 : chosen == 3 ? 8 : chosen == 0 ? 10 : 16;
            float angle = random.Next(1000000) / 1000000f * Mathf.PI * 2f;
            // Taking the square root of a uniform fraction spreads points evenly over the disc's
            // area instead of bunching them at its centre.
            float distance = Mathf.Sqrt(random.Next(1000000) / 1000000f) * radius;
            // Casting from 40 units up over a length of 120 reaches surfaces down to 80 below the
            // anchor.
            Vector3 from = anchor + new Vector3(Mathf.Cos(angle) * distance, 0f, Mathf.Sin(angle) * distance) + Vector3.up * 40f;
            RaycastHit hit;
            if (!Physics.Raycast(new Ray(from, Vector3.down), out hit, 120f, GameManager.LayerSettings.ThunderstormTargetablesMask, QueryTriggerInteraction.Ignore)) continue;
            // Rejects slopes steeper than a normal.y of 0.45 (about 63°), colliders on
            // rigidbodies, and points within 1 unit above the out-of-bounds height.
            if (hit.normal.y < .45f || hit.collider.attachedRigidbody != null || hit.point.y <= MainOutOfBoundsHazard.Height + 1f) continue;
            // 256 is 16 squared, so hits within 16 units horizontally of any occupied point are
            // rejected; height difference is ignored.
            if (occupied.Any(p => (new Vector2(p.x - hit.point.x, p.z - hit.point.z)).sqrMagnitude < 256f)) continue;
            position = hit.point;
            category = new[] { "Green", "Player", "Ball", "ItemPoint", "FairwayRoute" }[chosen];
            previous = chosen;
            return true;
        }
        // After twelve failed attempts the method returns false and leaves previous unchanged.
        return false;
    }
}
