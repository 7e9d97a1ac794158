/*
 * Holds the plugin's small nested helper types. Several hold a config entry or the owning plugin,
 * change a setting through parameterless methods, then call owner.SaveUiConfig so each UI click is
 * written out. Restore objects undo temporary changes to terrain holes, colliders and renderers,
 * and DunkContext measures points against owner.dunkCenter. Two MaskableGraphic subclasses build
 * their own meshes for a progress ring and rounded panels, and DefaultsConfig returns the gameplay
 * config sections to their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using RogueGolf.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace RogueGolf.Plugin {
public sealed partial class RogueGolfPlugin : BaseUnityPlugin {
    private sealed partial class BallShapeLease {
        /// <summary>
        /// Scales from the stored base radius and base scales rather than the current ones, so
        /// repeated calls don't compound: with radius 0.2, factor 1.5 gives 0.3 however often it
        /// runs. Visuals whose Transform has been destroyed are skipped.
        /// </summary>
        internal void Apply(float factor) {
            if (ball == null) return;
            ball.Collider.radius = radius * factor;
            foreach (KeyValuePair<Transform, Vector3> visual in visuals)
                if (visual.Key != null) visual.Key.localScale = visual.Value * factor;
        }
    }
    /// <summary>
    /// Pairs a reflected field with two boxed values, Native and Relaxed, and an Applied flag.
    /// </summary>
    private sealed class RateLease {
        internal FieldInfo Field;
        internal object Native;
        internal object Relaxed;
        internal bool Applied;
    }
    private sealed class UiAction {
        internal RectTransform Rect;
        internal Action Run;
        internal ScorecardShape Shape;
        internal Color Normal;
        internal string Help;
        internal string HelpName;
        internal ScorecardShape FocusOutline;
    }
    private struct HitContext {
        internal PlayerInfo Attacker;
        internal bool GolfSwing;
    }
    private sealed class EnumCycler<T> where T : struct {
        public T[] choices;
        public ConfigEntry<T> entry;
        public RogueGolfPlugin owner;
        /// <summary>
        /// Adding Length before the modulo keeps the index non-negative: with 3 choices at index 0,
        /// direction -1 gives (0 - 1 + 3) % 3 = 2, the last choice. If the current value is not in
        /// choices, IndexOf returns -1, so Next picks index 0 and Previous picks index 1.
        /// </summary>
        internal void Cycle(int direction) {
            int index = Array.IndexOf(choices, entry.Value);
            entry.Value = choices[(index + direction + choices.Length) % choices.Length];
            owner.SaveUiConfig();
        }
        internal void Previous() {
            Cycle(-1);
        }
        internal void Next() {
            Cycle(1);
        }
    }
    private sealed class DensityCycler {
        public SelectionDensityMode[] choices;
        public RogueGolfPlugin owner;
        /// <summary>
        /// Uses the same wrap-around as EnumCycler, but reads and writes owner.densityMode directly
        /// instead of a stored entry.
        /// </summary>
        internal void Cycle(int d) {
            int index = Array.IndexOf(choices, owner.densityMode.Value);
            owner.densityMode.Value = choices[(index + d + choices.Length) % choices.Length];
            owner.SaveUiConfig();
        }
        internal void Previous() {
            Cycle(-1);
        }
        internal void Next() {
            Cycle(1);
        }
    }
    private sealed class IntStepper {
        public ConfigEntry<int> entry;
        public int min;
        public int max;
        public int step;
        public RogueGolfPlugin owner;
        /// <summary>
        /// Clamps to [min, max] after moving one step: min 1, max 10, step 2 and value 9 gives 11,
        /// stored as 10.
        /// </summary>
        internal void Step(int d) {
            entry.Value = Math.Max(min, Math.Min(max, entry.Value + d * step));
            owner.SaveUiConfig();
        }
        internal void Decrease() {
            Step(-1);
        }
        internal void Increase() {
            Step(1);
        }
    }
    private sealed class BoolToggle {
        public ConfigEntry<bool> entry;
        public RogueGolfPlugin owner;
        internal void Toggle() {
            entry.Value = !entry.Value;
            owner.SaveUiConfig();
        }
    }
    private sealed class FloatStepper {
        public ConfigEntry<float> entry;
        public int max;
        public RogueGolfPlugin owner;
        /// <summary>
        /// Moves in whole units and clamps to [1, max], so the value never drops below 1.
        /// </summary>
        internal void Step(int d) {
            entry.Value = Math.Max(1f, Math.Min(max, entry.Value + d));
            owner.SaveUiConfig();
        }
        internal void Decrease() {
            Step(-1);
        }
        internal void Increase() {
            Step(1);
        }
    }
    private sealed class ThresholdStepper {
        public int index;
        public ConfigEntry<float> entry;
        public RogueGolfPlugin owner;
        /// <summary>
        /// Keeps the three phase thresholds strictly ordered. Each one must stay above the previous
        /// threshold (0 for the first) and below the next one (15001 for the last). If a full step
        /// would reach a neighbour, the value moves halfway toward it instead: lower 40, value
        /// 40.5, d = -1 gives 39.5, which becomes 40.25. If even that is not strictly inside the
        /// range, the value stays unchanged, but the config is still saved.
        /// </summary>
        internal void Step(int d) {
            float lower = index == 0 ? 0f : owner.phaseThresholds[index - 1].Value;
            float upper = index == 2 ? 15001f : owner.phaseThresholds[index + 1].Value;
            float next = entry.Value + d;
            if (next <= lower) {
                next = (lower + entry.Value) / 2f;
            }
            if (next >= upper) {
                next = (entry.Value + upper) / 2f;
            }
            if (next > lower && next < upper) {
                entry.Value = next;
            }
            owner.SaveUiConfig();
        }
        internal void Decrease() {
            Step(-1);
        }
        internal void Increase() {
            Step(1);
        }
    }
    private sealed class MouseHitTest {
        public Mouse mouse;
        internal bool Contains(UiAction action) {
            // No camera is passed, so the mouse position is tested as a screen-space overlay
            // point.
            return RectTransformUtility.RectangleContainsScreenPoint(
                action.Rect,
                mouse.position.ReadValue()
            );
        }
    }
    private sealed class ImpulseCounter {
        public int sourceHits;
        public float neighborImpulse;
        /// <summary>
        /// The parameter list only matches a callback signature. Only the number of calls is
        /// counted.
        /// </summary>
        internal void CountSourceHit(
            PlayerInventory inventory,
            ItemType itemType,
            ItemUseId itemUseId,
            Vector3 point,
            float distance,
            Vector3 impulse,
            bool isReflected,
            bool isExplosion,
            ProtectiveState protectiveState
        ) {
            sourceHits++;
        }
        internal void AddNeighborImpulse(
            PlayerInventory inventory,
            ItemType itemType,
            ItemUseId itemUseId,
            Vector3 point,
            float distance,
            Vector3 impulse,
            bool isReflected,
            bool isExplosion,
            ProtectiveState protectiveState
        ) {
            // Sums the impulse magnitudes and throws away their directions.
            neighborImpulse += impulse.magnitude;
        }
    }
    private sealed class PointHitTest {
        public Vector2 point;
        internal bool Contains(UiAction action) {
            return RectTransformUtility.RectangleContainsScreenPoint(action.Rect, point);
        }
    }
    private sealed class SpawnWeighting {
        public RogueGolfPlugin owner;
        /// <summary>
        /// The spawn weight is multiplied by the ItemQuality effect only when Powerful returns true
        /// for the item. Otherwise it keeps its own weight.
        /// </summary>
        internal float Weight(ItemPool.ItemSpawnChance chance) {
            return chance.spawnChanceWeight * (Powerful(chance.item) ?
                owner.effects[Parameter.ItemQuality] : 1f);
        }
    }
    private sealed class DunkContext {
        public RogueGolfPlugin owner;
        public GolfHole hole;
        public Func<Vector3, float> distanceSelector;
        public Func<Renderer, bool> rendererFilter;
        /// <summary>
        /// Ignores height: with dunkCenter (0, 5, 0) and point (3, 9, 4), the result is 5.
        /// </summary>
        internal float HorizontalDistance(Vector3 point) {
            return new Vector2(
                point.x - owner.dunkCenter.x,
                point.z - owner.dunkCenter.z
            ).magnitude;
        }
        /// <summary>
        /// A renderer matches if it is on the hole's own object or has that exact name, and in
        /// either case only while it is enabled.
        /// </summary>
        internal bool IsHoleRenderer(Renderer renderer) {
            return (renderer.gameObject == hole.gameObject
                || renderer.name == "Object fade plane") && renderer.enabled;
        }
    }
    private sealed class TerrainHoleRestore {
        public TerrainData data;
        public int x0;
        public int z0;
        public bool[,] original;
        public DunkContext dunk;
        /// <summary>
        /// The array is indexed [row, column], so GetHoles receives GetLength(1) as its width and
        /// GetLength(0) as its height. The holes are read back and compared cell by cell. Any
        /// difference throws, so the success log is written only after an exact match.
        /// </summary>
        internal void Restore() {
            if (data == null) return;
            data.SetHoles(x0, z0, original);
            bool[,] restored = data.GetHoles(x0, z0, original.GetLength(1), original.GetLength(0));
            for (int row = 0; row < original.GetLength(0); row++)
                for (int column = 0; column < original.GetLength(1); column++)
                    if (original[row, column] != restored[row, column])
                        throw new InvalidOperationException("Terrain hole restoration mismatch");

            dunk.owner.Logger.LogInfo(
                "[DUNK] Native terrain holes restored exactly");
        }
    }
    private sealed class ColliderRestore {
        public Collider collider;
        internal void Restore() {
            if (collider != null) collider.enabled = true;
        }
    }
    private sealed class RendererRestore {
        public Renderer renderer;
        internal void Restore() {
            if (renderer != null) renderer.enabled = true;
        }
    }
        [Serializable]
        private sealed class Selectors {
            /// <summary>
            /// One shared instance whose methods are passed as delegates. DefinitionId and
            /// DefinitionKey both return definition.Id.
            /// </summary>
            public static readonly Selectors Instance = new Selectors();
            internal bool IsSolidCollider(Collider collider) {
                return !collider.isTrigger && collider.enabled;
            }
            internal string DefinitionId(ModifierDefinition definition) {
                return definition.Id;
            }
            internal string DefinitionKey(ModifierDefinition definition) {
                return definition.Id;
            }
            internal int PairKey(KeyValuePair<int, string> pair) {
                return pair.Key;
            }
            internal string PairValue(KeyValuePair<int, string> pair) {
                return pair.Value;
            }
        }
    }
    public sealed class CycleRing : MaskableGraphic {
        private float progress;
        public float Progress {
            set {
                // Changes smaller than 0.002 are ignored so that tiny updates don't rebuild the
                // mesh.
                if (Mathf.Abs(progress - value) < 0.002f) return;
                progress = value; SetVerticesDirty();
            }
        }
        protected override void OnPopulateMesh(VertexHelper mesh) {
            mesh.Clear();
            var rect = rectTransform.rect;
            // The ring fits the smaller side of the rect and is 3 units thick.
            float radius = Mathf.Min(rect.width, rect.height) / 2f;
            const int Segments = 64;
            for (int i = 0; i < Segments; i++) {
                // Angles start at 90 degrees and decrease, so segment 0 sits at the top and the
                // ring fills clockwise.
                float from = (90f - i * 360f / Segments) * Mathf.Deg2Rad;
                float to = (90f - (i + 1) * 360f / Segments) * Mathf.Deg2Rad;
                // A segment is lit when its start fraction is below progress: at 0.5, segments 0
                // to 31 of 64 are gold.
                Color32 color = i / (float)Segments < progress
                    ? new Color32(237, 207, 107, 255)
                    : new Color32(150, 163, 138, 70);
                var p0 = new Vector2(Mathf.Cos(from), Mathf.Sin(from));
                var p1 = new Vector2(Mathf.Cos(to), Mathf.Sin(to));
                int start = mesh.currentVertCount;
                foreach (Vector2 p in new[] {
                    rect.center + p0 * radius,
                    rect.center + p1 * radius,
                    rect.center + p1 * (radius - 3f),
                    rect.center + p0 * (radius - 3f)
                }) mesh.AddVert(p, color, Vector2.zero);
                // Each segment is a quad of the four vertices just added, split into two triangles
                // that share start.
                mesh.AddTriangle(start, start + 1, start + 2);
                mesh.AddTriangle(start, start + 2, start + 3);
            }
        }
    }
    internal static class DefaultsConfig {
        internal const PrototypeStage Stage = PrototypeStage.Modifiers;
        internal const float IntermissionSeconds = 5f;
        internal static bool IsGameplaySection(string section) {
            // A section counts as gameplay if it appears in this list or starts with "Weights." or
            // "CustomItems.". Sections outside these are left alone by Reset.
            return new[] {
                "General", "Intermission", "Voting", "Progression",
                "Density", "Modifiers", "Modifiers.Enabled", "Tuning",
                "LawOfZeus", "CustomItems"
            }.Contains(section) || section.StartsWith(
                "Weights.", StringComparison.Ordinal
            ) || section.StartsWith(
                "CustomItems.", StringComparison.Ordinal
            );
        }
        internal static int Reset(ConfigFile config) {
            var entries = config
                .Where(p => IsGameplaySection(p.Key.Section))
                .Select(p => p.Value)
                .ToArray();
            // Auto-save is switched off for the batch so the file is written once, by config.Save.
            // The finally block restores the caller's setting even if a reset throws.
            bool save = config.SaveOnConfigSet; config.SaveOnConfigSet = false;
            try {
                foreach (ConfigEntryBase entry in entries) {
                    // Only these three keys in Progression take their value from
                    // RogueGolfDefaults.PhaseThresholds, offset by one: EarlyMidStartsAtPercent
                    // reads element 1. Every other entry gets its DefaultValue.
                    int thresholdIndex = Array.IndexOf(new[] {
                        "EarlyMidStartsAtPercent", "MidLateStartsAtPercent",
                        "LateStartsAtPercent"
                    }, entry.Definition.Key);
                    entry.BoxedValue = entry.Definition.Section == "Progression" && thresholdIndex >= 0
                        ? RogueGolfDefaults.PhaseThresholds[thresholdIndex + 1]
                        : entry.DefaultValue;
                }
                config.Save();
            } finally { config.SaveOnConfigSet = save; }
            // Returns how many entries were reset.
            return entries.Length;
        }
    }
    public sealed class ScorecardShape : MaskableGraphic {
        public float Radius = 14f; public bool TopCornersOnly;
        public bool Gradient; public Color GradientEnd;
        protected override void OnPopulateMesh(VertexHelper mesh) {
            mesh.Clear();
            Rect r = rectTransform.rect;
            // Blends from color at the left edge to GradientEnd at the right edge. Math.Max(1,
            // width) avoids dividing by zero on an empty rect.
            Color Tint(Vector2 p) {
                return Gradient
                    ? Color.Lerp(color, GradientEnd, (p.x - r.xMin) / Math.Max(1f, r.width))
                    : color;
            }
            // The corner radius is capped at half the shorter side: a 100 x 20 rect with Radius 14
            // uses 10.
            float radius = Math.Min(
                Radius, Math.Min(r.width, r.height) / 2f
            );
            // Vertex 0 is the centre of a triangle fan. The four corners then add 9 vertices each,
            // giving perimeter indices 1 to 36.
            mesh.AddVert(r.center, Tint(r.center), Vector2.zero);
            for (int corner = 0; corner < 4; corner++) {
                // Corners go counter-clockwise: 0 is top-right (0 to 90 degrees), 1 top-left, 2
                // bottom-left, 3 bottom-right. With TopCornersOnly, corners 2 and 3 get radius 0,
                // so their 9 vertices collapse onto the square corner.
                float cornerRadius = TopCornersOnly && corner >= 2 ? 0f : radius;
                var center = new Vector2(
                    corner == 0 || corner == 3 ? r.xMax - cornerRadius : r.xMin + cornerRadius,
                    corner < 2 ? r.yMax - cornerRadius : r.yMin + cornerRadius
                );
                for (int step = 0; step <= 8; step++) {
                    float angle = (corner * 90 + step * 90f / 8f) * Mathf.Deg2Rad;
                    var position = center + new Vector2(
                        Mathf.Cos(angle), Mathf.Sin(angle)
                    ) * cornerRadius;
                    mesh.AddVert(position, Tint(position), Vector2.zero);
                }
            }
            // Each triangle joins the centre to two neighbouring perimeter vertices. The last one
            // wraps from 36 back to 1 to close the shape.
            for (int i = 1; i <= 36; i++) {
                mesh.AddTriangle(0, i, i == 36 ? 1 : i + 1);
            }
        }
    }
}
