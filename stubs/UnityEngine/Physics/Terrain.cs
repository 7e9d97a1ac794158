// Stand-in for the Unity engine (Terrain, TerrainData): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        int res = 33, holesRes = 32;
        float[,] heights = new float[33, 33];
        bool[,] holes = Solid(32);
        public TerrainData() { EngineLoop.Assets.Add(this); }
        static bool[,] Solid(int n) { var h = new bool[n, n]; for (int i = 0; i < n; i++) for (int j = 0; j < n; j++) h[i, j] = true; return h; }
        public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);
        // Setting the resolution resets heights and sizes the hole map to resolution - 1, as the engine does.
        public int heightmapResolution { get => res; set { res = Math.Max(2, value); heights = new float[res, res]; holesRes = res - 1; holes = Solid(holesRes); } }
        public int holesResolution => holesRes;
        // u, v in 0..1 over the terrain; bilinear over the height samples.
        public float GetInterpolatedHeight(float u, float v)
        {
            float fx = Mathf.Clamp01(u) * (res - 1), fz = Mathf.Clamp01(v) * (res - 1);
            int x0 = Math.Min((int)fx, res - 2), z0 = Math.Min((int)fz, res - 2); float tx = fx - x0, tz = fz - z0;
            float h = Mathf.Lerp(Mathf.Lerp(heights[z0, x0], heights[z0, x0 + 1], tx), Mathf.Lerp(heights[z0 + 1, x0], heights[z0 + 1, x0 + 1], tx), tz);
            return h * size.y;
        }
        public Vector3 GetInterpolatedNormal(float u, float v)
        {
            float du = 1f / (res - 1), dv = 1f / (res - 1);
            float hx = GetInterpolatedHeight(u + du, v) - GetInterpolatedHeight(u - du, v), hz = GetInterpolatedHeight(u, v + dv) - GetInterpolatedHeight(u, v - dv);
            return new Vector3(-hx / (2 * du * size.x), 1, -hz / (2 * dv * size.z)).normalized;
        }
        // Hole map: [z, x]; false is a hole, true keeps the surface.
        public bool[,] GetHoles(int xBase, int yBase, int width, int height)
        {
            var r = new bool[height, width];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = holes[yBase + y, xBase + x];
            return r;
        }
        public void SetHoles(int xBase, int yBase, bool[,] values)
        {
            for (int y = 0; y < values.GetLength(0); y++) for (int x = 0; x < values.GetLength(1); x++) holes[yBase + y, xBase + x] = values[y, x];
        }
        internal bool IsHoleAt(float u, float v)
        {
            int x = Mathf.Clamp((int)(u * holesRes), 0, holesRes - 1), z = Mathf.Clamp((int)(v * holesRes), 0, holesRes - 1);
            return !holes[z, x];
        }
    }

    public sealed class Terrain : Behaviour
    {
        static readonly List<Terrain> live = new List<Terrain>();
        public static Terrain[] activeTerrains => live.Where(t => Alive(t) && t.isActiveAndEnabled).ToArray();
        public TerrainData terrainData { get; set; }
        internal override void RefreshActive() { if (!live.Contains(this)) live.Add(this); }
        internal override void OnDestroying(bool wasActive) => live.Remove(this);
        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            var go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = assignTerrain;
            go.AddComponent<TerrainCollider>().terrainData = assignTerrain;
            return go;
        }
    }
}
