// Stand-in for the game's tee: the platform players start the hole on, with spread-out spawn spots; not the game's code.
using UnityEngine;

public class GolfTeeingPlatform : MonoBehaviour
{
    [SerializeField] bool isActive = true;
    [SerializeField] float spacing = 2.5f;
    static GolfTeeingPlatform main;
    public bool IsActive => isActive && isActiveAndEnabled;
    public static GolfTeeingPlatform Main => main != null ? main : null;

    internal void SetMain(bool value) { isActive = value; if (value) main = this; }
    void OnDestroy() { if (ReferenceEquals(main, this)) main = null; }

    // Players line up across the platform: 0 in the middle, then right, left, right...
    public Vector3 GetSpawnPosition(int slot)
    {
        int side = slot == 0 ? 0 : (slot % 2 == 1 ? 1 : -1) * ((slot + 1) / 2);
        return transform.position + transform.right * (side * spacing) + Vector3.up * 1f;
    }
}
