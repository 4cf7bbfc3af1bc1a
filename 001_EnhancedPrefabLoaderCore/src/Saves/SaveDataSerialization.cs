using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EnhancedPrefabLoader.Core.Saves
{
    internal class SaveDataSerialization
    {
        /// <summary>
        /// TypeNameHandling.Auto writes a "$type" where an object's type differs from the declared
        /// one, so each SaveData entry reads back as the subclass it was saved as, while the
        /// dictionaries and game objects carry none. The binder decides how those names map to
        /// types in both directions.
        /// </summary>
        private readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
            SerializationBinder = new EplSerializationBinder()
        };

        /// <summary>
        /// Inline type names written by older EPL builds — the "$type" strings embedded in save entries
        /// before the type registry existed. Rewritten to the current registry code on load.
        /// </summary>
        private static readonly Dictionary<string, string> LegacyTypeRewrites = new Dictionary<string, string>
        {
            { "EnhancedPrefabLoader.Models.SaveData.ItemSaveData", "item" },
            { "EnhancedPrefabLoader.Models.SaveData.DecoSaveData", "deco" },
            { "EnhancedPrefabLoader.Models.SaveData.CardExpansionSaveData", "cardExpansion" },
            { "EnhancedPrefabLoader.Saves.ModSaveData", "savedata" }
        };

        /// <summary>
        /// Returns null both when the file is missing and when it cannot be parsed, so callers
        /// cannot tell the two apart. Only the parse failure leaves a backup.
        /// </summary>
        internal Dictionary<string, SaveData> LoadFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                ModLogger.Warning($"No save file found at path {filePath}");
                return null;
            }

            try
            {
                // The file is parsed to an untyped tree first so type annotations can be rewritten
                // before the typed deserializer resolves them.
                JToken token = JToken.Parse(File.ReadAllText(filePath));
                NormalizeTypeAnnotations(token);

                return token.ToObject<Dictionary<string, SaveData>>(JsonSerializer.Create(serializerSettings));
            }
            catch (Exception e)
            {
                // Keep the unreadable file aside: the caller falls back to defaults, and the next save would
                // otherwise overwrite the only copy of the player's run.
                ModLogger.Error($"Failed to load save file {filePath}: {e.Message}");
                BackupUnreadableFile(filePath);
                return null;
            }
        }

        /// <summary>
        /// Copies an unreadable save file to a timestamped backup so it is recoverable. Best effort — a
        /// failed backup must not take down the fallback-to-defaults path.
        /// </summary>
        private static void BackupUnreadableFile(string filePath)
        {
            try
            {
                // The timestamp is only accurate to the second, and overwrite is true, so two
                // failures in the same second share one backup file.
                string backupPath = $"{filePath}.{DateTime.Now:yyyyMMdd_HHmmss}.bak";
                File.Copy(filePath, backupPath, true);
                ModLogger.Error($"The unreadable save file was backed up to {backupPath} — the next in-game save will overwrite the original.");
            }
            catch (Exception e)
            {
                ModLogger.Error($"Failed to back up unreadable save file {filePath}: {e.Message}");
            }
        }

        /// <summary>
        /// Rewrites inline type annotations before deserialization:
        /// legacy assembly-qualified names (no current alias) become the registry code they correspond to,
        /// and any other stale type name is dropped so the declared property type applies.
        /// Entries that carry neither a modern annotation nor a recognizable legacy name are left as-is —
        /// the loader warns about them and prunes them after processing.
        /// </summary>
        private static void NormalizeTypeAnnotations(JToken token)
        {
            if (token is JObject obj)
            {
                JProperty typeProp = obj.Property("$type");
                if (typeProp != null)
                {
                    string typeValue = typeProp.Value.ToString();
                    // Split(',')[0] strips the assembly part, e.g.
                    // "EnhancedPrefabLoader.Saves.ModSaveData, SomeAssembly" becomes
                    // "EnhancedPrefabLoader.Saves.ModSaveData", which maps to "savedata".
                    if (LegacyTypeRewrites.TryGetValue(typeValue.Split(',')[0].Trim(), out string modernCode))
                    {
                        typeProp.Value = modernCode;
                    }
                    else if (typeValue.Contains('.') || typeValue.Contains(','))
                    {
                        typeProp.Remove();
                    }
                }

                // The "$type" property is removed before this loop starts, so obj's property list
                // does not change while it is enumerated.
                foreach (JProperty child in obj.Properties())
                {
                    NormalizeTypeAnnotations(child.Value);
                }
            }
            else if (token is JArray array)
            {
                foreach (JToken child in array)
                {
                    NormalizeTypeAnnotations(child);
                }
            }
        }

        internal void SaveToFile(Dictionary<string, SaveData> saveData, string filePath)
        {
            try
            {
                // A write failure is only logged. The caller is not told and the file may be left
                // partly written.
                string json = JsonConvert.SerializeObject(saveData, serializerSettings);
                File.WriteAllText(filePath, json);
            }
            catch (Exception e)
            {
                ModLogger.Error($"Failed to save file {filePath}: {e.Message}");
            }
        }
    }
}
