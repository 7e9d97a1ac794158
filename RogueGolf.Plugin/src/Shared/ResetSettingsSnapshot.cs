using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace RogueGolf.Shared
{
    /// <summary>
    /// Snapshot of the config values in the selected sections. Read returns the captured
    /// value for an entry, or the live value when the entry was not captured.
    /// </summary>
    internal sealed class ResetSettingsSnapshot
    {
        private readonly Dictionary<ConfigEntryBase, object> values;

        internal ResetSettingsSnapshot(ConfigFile config, Func<string, bool> includeSection)
        {
            // Entries are keyed by instance and boxed at construction; later edits to the live
            // values leave the captured ones unchanged.
            values = config.Where(p => includeSection(p.Key.Section)).ToDictionary(p => p.Value, p => p.Value.BoxedValue);
        }

        /// <summary>
        /// The cast assumes the stored box holds exactly T.
        /// </summary>
        internal T Read<T>(ConfigEntry<T> entry) => values.TryGetValue(entry, out object v) ? (T)v : entry.Value;
    }
}
