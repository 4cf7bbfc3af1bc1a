// Stand-in for BepInEx 5's ConfigFile (BepInEx can't be had here): settings bound by section and
// key, read from and saved to a plain .cfg text file ("[Section]" headers, "Key = Value" lines,
// "#" comments).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        /// <summary>
        /// Values read from the file for settings not bound yet; kept so saving does not lose them.
        /// </summary>
        private readonly Dictionary<ConfigDefinition, string> orphanedEntries = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);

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

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            // This stub accepts any IConvertible type and, of the Unity types, only Vector2,
            // whereas BepInEx's TOML converter also handles Vector3, Vector4, Quaternion and
            // Color.
            if (!typeof(IConvertible).IsAssignableFrom(typeof(T)) && typeof(T) != typeof(UnityEngine.Vector2))
            {
                throw new ArgumentException($"Type {typeof(T)} is not supported by the config system.");
            }

            if (entries.TryGetValue(configDefinition, out var existing))
            {
                return (ConfigEntry<T>)existing;
            }

            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            entries[configDefinition] = entry;

            if (orphanedEntries.TryGetValue(configDefinition, out var storedValue))
            {
                entry.SetSerializedValue(storedValue);
                orphanedEntries.Remove(configDefinition);
            }

            // This stub always saves after a new binding, while BepInEx saves only while
            // SaveOnConfigSet is true, a property this stub lacks.
            Save();
            return entry;
        }

        /// <summary>
        /// Reads the file again; bound settings take the values it holds.
        /// </summary>
        public void Reload()
        {
            // BepInEx clears its orphaned values before reading and raises ConfigReloaded
            // afterwards; this stub does neither, so orphans read earlier stay until a Bind claims
            // them.
            var section = string.Empty;

            foreach (var rawLine in File.ReadAllLines(ConfigFilePath))
            {
                var line = rawLine.Trim();

                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                var split = line.IndexOf('=');
                if (split < 0)
                {
                    continue;
                }

                var definition = new ConfigDefinition(section, line.Substring(0, split).Trim());
                var value = line.Substring(split + 1).Trim();

                if (entries.TryGetValue(definition, out var entry))
                {
                    entry.SetSerializedValue(value);
                }
                else
                {
                    orphanedEntries[definition] = value;
                }
            }
        }

        public void Save()
        {
            var lines = entries.Values.Select(e => (e.Definition, Value: e.GetSerializedValue(), Entry: e))
                .Concat(orphanedEntries.Select(o => (Definition: o.Key, o.Value, Entry: (ConfigEntryBase)null)));

            var text = new StringBuilder();
            foreach (var section in lines.GroupBy(l => l.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();

                foreach (var (definition, value, entry) in section.OrderBy(l => l.Definition.Key, StringComparer.Ordinal))
                {
                    if (entry != null)
                    {
                        if (!string.IsNullOrEmpty(entry.Description.Description))
                        {
                            text.AppendLine($"## {entry.Description.Description.Replace("\n", "\n## ")}");
                        }

                        text.AppendLine($"# Setting type: {entry.SettingType.Name}");
                        text.AppendLine($"# Default value: {entry.GetSerializedDefault()}");
                    }

                    text.AppendLine($"{definition.Key} = {value}").AppendLine();
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
