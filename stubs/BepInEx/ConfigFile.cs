// Stand-in for the BepInEx loader's settings file (BepInEx.Configuration.ConfigFile): a .cfg file of
// "[Section]" blocks and "Key = value" lines, really written and read. Not the real loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// BepInEx's ConfigFile also implements IDictionary and offers SettingChanged and
    /// ConfigReloaded events. This stub has none of these.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file for keys nobody has bound (yet): used by a later Bind and kept when saving.
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            if (File.Exists(ConfigFilePath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public bool SaveOnConfigSet { get; set; } = true;

        // A copy in binding order, so callers may bind or set values while going through it.
        public ICollection<ConfigDefinition> Keys => _entries.Keys.ToList();

        public ConfigEntryBase this[ConfigDefinition key] => _entries[key];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out ConfigEntryBase existing))
            {
                return existing as ConfigEntry<T> ?? throw new ArgumentException(
                    definition + " is already bound as " + existing.SettingType.Name + ", not " + typeof(T).Name + ".");
            }
            if (!ValueText.Supports(typeof(T)))
            {
                throw new ArgumentException("Settings of type " + typeof(T).Name + " are not supported.");
            }
            configDescription ??= new ConfigDescription(string.Empty);
            if (configDescription.AcceptableValues != null && configDescription.AcceptableValues.ValueType != typeof(T))
            {
                throw new ArgumentException("The acceptable values of " + definition + " are not of type " + typeof(T).Name + ".");
            }

            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            if (_orphans.TryGetValue(definition, out string text))
            {
                _orphans.Remove(definition);
                if (ValueText.TryRead(typeof(T), text, out object value))
                {
                    entry.Assign(value);
                }
            }
            _entries.Add(definition, entry);
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        // Reads the file again. All values are taken in first, then SettingChanged is raised for the entries whose
        // value changed, so handlers see the whole new state. Unreadable values keep the old one; nothing is written.
        public void Reload()
        {
            string[] lines = File.ReadAllLines(ConfigFilePath);
            _orphans.Clear();
            var changed = new List<ConfigEntryBase>();
            string section = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 0 || section == null)
                {
                    continue;
                }
                var definition = new ConfigDefinition(section, line.Substring(0, equals).Trim());
                string text = line.Substring(equals + 1).Trim();
                if (!_entries.TryGetValue(definition, out ConfigEntryBase entry))
                {
                    _orphans[definition] = text;
                }
                else if (ValueText.TryRead(entry.SettingType, text, out object value) && entry.Assign(value) && !changed.Contains(entry))
                {
                    changed.Add(entry);
                }
            }
            foreach (ConfigEntryBase entry in changed)
            {
                entry.RaiseSettingChanged();
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            IEnumerable<string> sections = _entries.Keys.Concat(_orphans.Keys).Select(d => d.Section)
                .Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                text.Append('[').Append(section).AppendLine("]").AppendLine();
                foreach (ConfigEntryBase entry in _entries.Values.Where(e => e.Definition.Section == section))
                {
                    entry.WriteTo(text);
                }
                foreach (KeyValuePair<ConfigDefinition, string> orphan in _orphans.Where(o => o.Key.Section == section))
                {
                    text.Append(orphan.Key.Key).Append(" = ").AppendLine(orphan.Value).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void OnValueSet()
        {
            if (SaveOnConfigSet)
            {
                Save();
            }
        }
    }
}
