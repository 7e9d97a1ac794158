// Stand-in for the BepInEx plug-in loader (BepInEx.Configuration entries, descriptions, acceptable values): plain replacement so RogueGolf runs without the loader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            if (string.IsNullOrWhiteSpace(section) || section.IndexOfAny(new[] { '[', ']', '\n', '\r', '=' }) >= 0) throw new ArgumentException("Invalid section: " + section, nameof(section));
            if (string.IsNullOrWhiteSpace(key) || key.IndexOfAny(new[] { '[', ']', '\n', '\r', '=', '#' }) >= 0) throw new ArgumentException("Invalid key: " + key, nameof(key));
            // Padded section and key names are trimmed here, whereas BepInEx throws on leading or
            // trailing whitespace in them.
            Section = section.Trim(); Key = key.Trim();
        }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a?.Equals(b) ?? b is null;
        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        { Description = description ?? ""; AcceptableValues = acceptableValues; Tags = tags ?? new object[0]; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }
        public Type ValueType { get; }
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        /// <summary>The comment line written above the value in the .cfg file.</summary>
        public abstract string ToDescriptionString();
    }

    /// <summary>Values outside [MinValue, MaxValue] are clamped to the nearest end.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            // Equal ends are accepted here, whereas BepInEx throws whenever minValue is not below
            // maxValue.
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("minValue has to be lower than maxValue");
            MinValue = minValue; MaxValue = maxValue;
        }
        public virtual T MinValue { get; }
        public virtual T MaxValue { get; }
        public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
        public override string ToDescriptionString() => $"# Acceptable value range: From {TomlTypeConverter.ConvertToString(MinValue, typeof(T))} to {TomlTypeConverter.ConvertToString(MaxValue, typeof(T))}";
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
        public ConfigEntryBase ChangedSetting { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile; Definition = definition; SettingType = settingType;
            Description = configDescription ?? ConfigDescription.Empty;
            if (Description.AcceptableValues != null && !settingType.IsAssignableFrom(Description.AcceptableValues.ValueType))
                throw new ArgumentException("AcceptableValues has a different type than the setting: " + definition);
            DefaultValue = defaultValue;
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);
        /// <summary>
        /// Unparsable text throws here, whereas BepInEx catches the failure, logs a warning and
        /// keeps the current value.
        /// </summary>
        public void SetSerializedValue(string value) => BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);

        protected T ClampValue<T>(T value) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        protected void OnSettingChanged(object sender) => ConfigFile.OnSettingChanged(sender, this);

        /// <summary>The comment block above the value: description, type, default, acceptable values.</summary>
        public void WriteDescription(StringBuilder b)
        {
            if (!string.IsNullOrEmpty(Description.Description)) b.Append("## ").Append(Description.Description.Replace("\r", "").Replace("\n", "\n## ")).Append('\n');
            b.Append("# Setting type: ").Append(SettingType.Name).Append('\n');
            b.Append("# Default value: ").Append(TomlTypeConverter.ConvertToString(DefaultValue, SettingType)).Append('\n');
            if (Description.AcceptableValues != null) b.Append(Description.AcceptableValues.ToDescriptionString()).Append('\n');
            else if (SettingType.IsEnum)
            {
                b.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(SettingType))).Append('\n');
                if (SettingType.IsDefined(typeof(FlagsAttribute), false)) b.Append("# Multiple values can be set at the same time by separating them with , (e.g. Debug, Warning)\n");
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            value = ClampValue(defaultValue);
        }

        public event EventHandler SettingChanged;

        /// <summary>Setting clamps to the acceptable values; a change raises SettingChanged and saves the file when SaveOnConfigSet.</summary>
        public T Value
        {
            get => value;
            set
            {
                value = ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                OnSettingChanged(this);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }
}
