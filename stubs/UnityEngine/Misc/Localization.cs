// Stand-in for Unity Localization (UnityEngine.Localization): string tables in memory; a localized string reads its table entry and pushes it to listeners.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Localization.Tables
{
    public class StringTableEntry
    {
        public string Key { get; internal set; }
        public string Value { get; set; }
    }
    public class StringTable : ScriptableObject
    {
        readonly Dictionary<string, StringTableEntry> entries = new Dictionary<string, StringTableEntry>();
        public string TableCollectionName { get; internal set; }
        public StringTableEntry AddEntry(string key, string localized)
        {
            if (!entries.TryGetValue(key, out var e)) entries[key] = e = new StringTableEntry { Key = key };
            e.Value = localized; return e;
        }
        public StringTableEntry GetEntry(string key) => entries.TryGetValue(key, out var e) ? e : null;
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalizedStringDatabase
    {
        readonly Dictionary<string, Tables.StringTable> tables = new Dictionary<string, Tables.StringTable>();
        // Tables are made on first request (the stand-in has no table assets to load).
        public Tables.StringTable GetTable(string tableReference)
        {
            if (!tables.TryGetValue(tableReference, out var t) || !t) tables[tableReference] = t = new Tables.StringTable { TableCollectionName = tableReference, name = tableReference };
            return t;
        }
        /// <summary>
        /// A missing entry gives the entry key itself in this stub, whereas Unity Localization by
        /// default returns its missing-translation message.
        /// </summary>
        public string GetLocalizedString(string tableReference, string tableEntryReference) => GetTable(tableReference).GetEntry(tableEntryReference)?.Value ?? tableEntryReference;
    }
    public class LocalizationSettings : ScriptableObject
    {
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }
}

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public string TableReference { get; set; }
        public string TableEntryReference { get; set; }
        /// <summary>Stand-in only: the text this string resolves to (no string tables in the stand-in).</summary>
        public string Value { get; set; }
        public string GetLocalizedString() => Value ?? (TableReference != null && TableEntryReference != null ? Settings.LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference) : TableEntryReference ?? "");
    }
}

namespace UnityEngine.Localization.Components
{
    [Serializable] public class UnityEventString : UnityEvent<string> { }

    public class LocalizeStringEvent : MonoBehaviour
    {
        public LocalizedString StringReference { get; set; } = new LocalizedString();
        public UnityEventString OnUpdateString { get; set; } = new UnityEventString();
        void OnEnable() => RefreshString();
        /// <summary>
        /// In this stub the text is sent only on enable or on an explicit call, because it does not
        /// follow locale changes as Unity's component does.
        /// </summary>
        public void RefreshString() => OnUpdateString.Invoke(StringReference.GetLocalizedString());
    }
}
