/*
 * Binds the three progression phase thresholds in a BepInEx config file, migrating deprecated
 * hole-number keys into percentage keys that act only as defaults.
 */
using System.Linq;
using BepInEx.Configuration;
using RogueGolf.Core;

namespace RogueGolf.Plugin;

internal static class ProgressionConfig
{
    internal static ConfigEntry<float>[] BindThresholds(ConfigFile config, System.Action<string> warn)
    {
        // Name i fills boundary i+1; boundary 0 keeps its default.
        var names = new[] { "EarlyMid", "MidLate", "Late" };
        var legacyStarts = RogueGolfDefaults.LegacyPhaseStarts;
        // Binding creates each deprecated key with its default if absent, then takes its value.
        for (var i = 0; i < names.Length; i++)
            legacyStarts[i + 1] = config.Bind(
                "Progression", names[i] + "StartsAtHole", legacyStarts[i + 1],
                "Deprecated: retained for migration/reference. Edit StartsAtPercent instead.").Value;
        float[] migrated;
        // Boundaries the migration rejects with ArgumentException fall back to the default
        // thresholds with a warning.
        try { migrated = CourseProgress.MigrateLegacyStarts(legacyStarts); }
        catch (System.ArgumentException)
        {
            migrated = RogueGolfDefaults.PhaseThresholds;
            warn?.Invoke("[CONFIG] Invalid legacy progression boundaries retained; using adaptive defaults.");
        }
        // The migrated value is only the default, so an existing percent key overrides it; the
        // range allows 0 to 15000.
        var thresholds = names.Select((band, i) => config.Bind(
            "Progression", band + "StartsAtPercent", migrated[i + 1],
            new ConfigDescription(
                "Selectable-course completion percentage. Strictly increasing above 0. Values above 100 keep a migrated phase unreachable. Deprecated hole keys are used only when this key is absent.",
                new AcceptableValueRange<float>(0, 15_000)))).ToArray();
        // Saving writes any keys created by the binds above.
        config.Save();
        return thresholds;
    }
}
