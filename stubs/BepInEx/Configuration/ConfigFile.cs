// Stand-in for the BepInEx plug-in loader (BepInEx.Configuration.ConfigFile): plain replacement so RogueGolf runs without the loader; reads and writes a real .cfg file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// The settings of one plug-in and their .cfg file: <c>[Section]</c> headers, <c>## description</c>, <c># Setting type:</c>,
    /// <c># Default value:</c>, <c># Acceptable value range:</c> comment lines and <c>Key = value</c> lines. Values read from the file
    /// before a key is bound are kept as orphaned entries (and written back) until Bind claims them.
    /// </summary>
    public class ConfigFile : IDictionary<ConfigDefinition, ConfigEntryBase>
    {
        readonly object ioLock = new object();
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly List<ConfigEntryBase> order = new List<ConfigEntryBase>();
        readonly BepInPlugin ownerMetadata;
        bool reloading;
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath ?? throw new ArgumentNullException(nameof(configPath)));
            this.ownerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        /// <summary>Save the file after every Bind and every changed value.</summary>
        public bool SaveOnConfigSet { get; set; } = true;
        /// <summary>Values present in the file whose key is not bound (yet), by definition, as file text.</summary>
        public Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public event EventHandler ConfigReloaded;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
            => Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T))) throw new ArgumentException($"Type {typeof(T)} is not supported by the config system.");
            lock (ioLock)
            {
                // Binding a key again returns the same entry; a different type throws
                // InvalidOperationException here, whereas BepInEx casts, so it throws
                // InvalidCastException.
                if (entries.TryGetValue(configDefinition, out var existing))
                    return existing as ConfigEntry<T> ?? throw new InvalidOperationException($"{configDefinition} is already bound as {existing.SettingType.Name}, not {typeof(T).Name}.");
                var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                entries[configDefinition] = entry; order.Add(entry);
                if (OrphanedEntries.TryGetValue(configDefinition, out var text))
                {
                    bool was = reloading; reloading = true;
                    try { entry.SetSerializedValue(text); } catch (Exception) { /* unreadable value: the default stays */ }
                    finally { reloading = was; }
                    OrphanedEntries.Remove(configDefinition);
                }
                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        /// <summary>Reads the file again: bound keys take the file's values, unknown keys become orphaned entries. Throws when the file is missing.</summary>
        public void Reload()
        {
            lock (ioLock)
            {
                var lines = File.ReadAllLines(ConfigFilePath);
                OrphanedEntries.Clear();
                reloading = true;
                try
                {
                    string section = "";
                    foreach (var raw in lines)
                    {
                        var line = raw.Trim();
                        if (line.Length == 0 || line.StartsWith("#")) continue;
                        if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                        int eq = line.IndexOf('=');
                        if (eq <= 0 || section.Length == 0) continue;
                        ConfigDefinition definition;
                        try { definition = new ConfigDefinition(section, line.Substring(0, eq)); } catch (ArgumentException) { continue; }
                        var value = line.Substring(eq + 1).Trim();
                        if (entries.TryGetValue(definition, out var entry))
                        {
                            try { entry.SetSerializedValue(value); } catch (Exception) { /* unreadable value: the current one stays */ }
                        }
                        else OrphanedEntries[definition] = value;
                    }
                }
                finally { reloading = false; }
            }
            ConfigReloaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Writes every bound entry (with its description block) and every orphaned entry, grouped by section in name order.</summary>
        public void Save()
        {
            lock (ioLock)
            {
                var b = new StringBuilder();
                if (ownerMetadata != null)
                    b.Append("## Settings file was created by plugin ").Append(ownerMetadata.Name).Append(" v").Append(ownerMetadata.Version)
                     .Append("\n## Plugin GUID: ").Append(ownerMetadata.GUID).Append("\n\n");
                var all = order.Select(e => (e.Definition, Entry: e, Text: e.GetSerializedValue()))
                    .Concat(OrphanedEntries.Select(o => (Definition: o.Key, Entry: (ConfigEntryBase)null, Text: o.Value)));
                foreach (var section in all.GroupBy(x => x.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    b.Append('[').Append(section.Key).Append("]\n\n");
                    foreach (var x in section)
                    {
                        x.Entry?.WriteDescription(b);
                        b.Append(x.Definition.Key).Append(" = ").Append(x.Text).Append("\n\n");
                    }
                }
                var folder = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                File.WriteAllText(ConfigFilePath, b.ToString().Replace("\n", Environment.NewLine), new UTF8Encoding(false));
            }
        }

        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changedEntry));
            if (SaveOnConfigSet && !reloading) Save();
        }

        public ConfigEntryBase this[ConfigDefinition key] { get { lock (ioLock) return entries[key]; } set => throw new InvalidOperationException("Directly setting a config entry is not supported; use Bind."); }
        public ICollection<ConfigDefinition> Keys { get { lock (ioLock) return order.Select(e => e.Definition).ToArray(); } }
        public ICollection<ConfigEntryBase> Values { get { lock (ioLock) return order.ToArray(); } }
        public int Count { get { lock (ioLock) return entries.Count; } }
        public bool IsReadOnly => false;
        public bool ContainsKey(ConfigDefinition key) { lock (ioLock) return entries.ContainsKey(key); }
        public bool Contains(KeyValuePair<ConfigDefinition, ConfigEntryBase> item) { lock (ioLock) return entries.TryGetValue(item.Key, out var e) && e == item.Value; }
        public bool TryGetValue(ConfigDefinition key, out ConfigEntryBase value) { lock (ioLock) return entries.TryGetValue(key, out value); }
        public void Add(ConfigDefinition key, ConfigEntryBase value) => throw new InvalidOperationException("Directly adding a config entry is not supported; use Bind.");
        public void Add(KeyValuePair<ConfigDefinition, ConfigEntryBase> item) => Add(item.Key, item.Value);
        /// <summary>Unbinds the entry; the file keeps it only until the next Save.</summary>
        public bool Remove(ConfigDefinition key) { lock (ioLock) { if (!entries.TryGetValue(key, out var e)) return false; entries.Remove(key); order.Remove(e); return true; } }
        public bool Remove(KeyValuePair<ConfigDefinition, ConfigEntryBase> item) => Contains(item) && Remove(item.Key);
        public void Clear() { lock (ioLock) { entries.Clear(); order.Clear(); } }
        public void CopyTo(KeyValuePair<ConfigDefinition, ConfigEntryBase>[] array, int arrayIndex) { lock (ioLock) Snapshot().CopyTo(array, arrayIndex); }
        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() { KeyValuePair<ConfigDefinition, ConfigEntryBase>[] all; lock (ioLock) all = Snapshot(); return ((IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>)all).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        KeyValuePair<ConfigDefinition, ConfigEntryBase>[] Snapshot() => order.Select(e => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(e.Definition, e)).ToArray();
    }
}
