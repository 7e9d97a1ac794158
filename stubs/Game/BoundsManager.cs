// Stand-in for the game's level bounds: the playable box of the hole and the green's outline; not the game's code.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Splines;

public class BoundsManager : SingletonBehaviour<BoundsManager>
{
    [SerializeField] Bounds levelBounds;
    [SerializeField] SplineContainer greenBounds;
    internal void Setup(Bounds level, SplineContainer green) { levelBounds = level; greenBounds = green; }

    // Inside the level box (horizontally) and above the out-of-bounds water.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsPointInLevelBoundsImmediate(Vector3 point)
    {
        if (!HasInstance) return true;
        var b = Instance.levelBounds;
        return point.x >= b.min.x && point.x <= b.max.x && point.z >= b.min.z && point.z <= b.max.z && point.y <= b.max.y && point.y > MainOutOfBoundsHazard.Height;
    }

    public static bool TryGetLevelBounds(ref Bounds bounds)
    {
        if (!HasInstance) return false;
        bounds = Instance.levelBounds;
        return true;
    }
}

public class TerrainManager : SingletonBehaviour<TerrainManager>
{
    [SerializeField] Terrain[] terrains = new Terrain[0];
    public static Terrain[] Terrains => HasInstance ? Instance.terrains : null;
    internal void Setup(params Terrain[] value) => terrains = value;
}

// The water under the level: anything below Height is out of bounds.
public class MainOutOfBoundsHazard : SingletonBehaviour<MainOutOfBoundsHazard>
{
    public static float Height => HasInstance ? Instance.transform.position.y : float.NegativeInfinity;
}

// Present only in the driving range (the lobby area before a course).
public class DrivingRangeManager : SingletonBehaviour<DrivingRangeManager> { }
