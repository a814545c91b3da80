// Stand-in for BepInEx.Configuration: config entries kept in a plain .cfg file (BepInEx is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition other) => other != null && other.Section == Section && other.Key == Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// No check that MinValue is below MaxValue here; BepInEx throws an ArgumentException when
        /// it is not.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile; Definition = definition; SettingType = settingType; DefaultValue = defaultValue; Description = configDescription;
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue()
        {
            var v = BoxedValue;
            if (v is bool b) return b ? "true" : "false";
            if (v is string s) return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public void SetSerializedValue(string value)
        {
            var t = SettingType;
            BoxedValue = t == typeof(string) ? Regex.Replace(value, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value)
                : t.IsEnum ? Enum.Parse(t, value.Trim(), true)
                : t == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(value)
                : Convert.ChangeType(value.Trim(), t, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;
        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription) { _value = Clamp(defaultValue); }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                value = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue { get => Value; set => Value = value is T t ? t : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); }

        T Clamp(T value) => Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }

    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) { if (saveOnInit) Save(); return; }
            string section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#")) _orphans[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var def = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(def, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            _entries[def] = entry;
            if (_orphans.TryGetValue(def, out var stored))
            {
                _orphans.Remove(def);
                // A stored value that fails to parse is dropped silently here, keeping the
                // default; BepInEx logs a warning for it.
                try { entry.SetSerializedValue(stored); } catch (Exception) { }
            }
            // Saves on every new Bind; BepInEx saves here only when SaveOnConfigSet is true.
            Save();
            return entry;
        }

        public void Save()
        {
            // Writes only the description above each key; BepInEx also writes a file header and
            // lines for the setting type, default value and acceptable values.
            var sb = new StringBuilder();
            var values = _entries.Values.Select(e => (Def: e.Definition, Desc: e.Description?.Description, Value: e.GetSerializedValue()))
                .Concat(_orphans.Select(o => (Def: o.Key, Desc: (string)null, o.Value)));
            foreach (var section in values.GroupBy(v => v.Def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(section.Key).Append("]\n\n");
                foreach (var v in section)
                {
                    if (!string.IsNullOrEmpty(v.Desc))
                        foreach (var d in v.Desc.Split('\n')) sb.Append("# ").Append(d).Append('\n');
                    sb.Append(v.Def.Key).Append(" = ").Append(v.Value).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        internal void OnSettingChanged() { if (SaveOnConfigSet) Save(); }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();
        readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; _modifiers = modifiers; }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? new KeyCode[0];

        public bool IsDown() => Held(Input.GetKeyDown);
        public bool IsPressed() => Held(Input.GetKey);
        public bool IsUp() => Held(Input.GetKeyUp);
        /// <summary>
        /// Extra held modifier keys don't block a match here; BepInEx rejects the shortcut when
        /// modifier keys outside its list are held.
        /// </summary>
        bool Held(Func<KeyCode, bool> main) => MainKey != default && main(MainKey) && Modifiers.All(Input.GetKey);

        public override string ToString() => MainKey == default ? "Not set" : string.Join(" + ", Modifiers.Append(MainKey));

        public static KeyboardShortcut Deserialize(string str)
        {
            if (string.IsNullOrWhiteSpace(str) || str.Trim() == "Not set") return Empty;
            var keys = str.Split('+').Select(s => (KeyCode)Enum.Parse(typeof(KeyCode), s.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys.Last(), keys.Take(keys.Length - 1).ToArray());
        }
    }
}
