/*
 * Adds new named constants to enum types in a loaded assembly. For each enum named in the user
 * data, it first re-creates saved name/value pairs that don't clash with existing members and
 * drops clashing pairs from the saved data. It then gives each remaining requested name the lowest
 * free value at or above the starting value and records that value back into the saved data. The
 * saved-data dictionaries are changed in place so the caller can write them out and later runs
 * reuse the same values.
 */
using EnhancedPrefabLoader.Shared.Extensions;
using Mono.Cecil;

namespace EnhancedPrefabLoader.Prepatch;

/// <summary>
/// Manages enum values.
/// </summary>
public class EnumPatcher
{
    /// <summary>
    /// Patcher for enums in assembly.
    /// </summary>
    /// <param name="assembly">Assembly to patch.</param>
    /// <param name="startingValue">Starting value for user defined entries.</param>
    /// <param name="userData">User data for enums.</param>
    /// <param name="savedData">Saved data for enums.</param>
    public void PatchEnums(AssemblyDefinition assembly, int startingValue, Dictionary<string, HashSet<string>> userData, Dictionary<string, Dictionary<string, int>> savedData)
    {
        // Each enum key in the user data is handled on its own; saved entries for enums absent
        // from the user data are not touched.
        foreach (var enumName in userData.Keys)
        {
            // Reset for each enum, so every enum searches for free values from the same start:
            // with 200000 and 200001 already taken, the first new name gets 200002.
            var currentValue = startingValue;

            // Only top-level types of the main module are matched, by simple name; a missing or
            // non-enum type is logged and skipped.
            var typeDefinition = assembly.MainModule.Types.FirstOrDefault(t => t.Name == enumName);

            if (typeDefinition == null || !typeDefinition.IsEnum)
            {
                Patcher.Log.LogWarning($"Enum type {enumName} not found in assembly.");
                continue;
            }

            // A static literal field with a constant is an enum member; its attributes are copied
            // onto every new field so the added members match. An enum with no such member is
            // skipped.
            var constantField = typeDefinition.Fields.FirstOrDefault(f => f.HasConstant && f.IsStatic && f.IsLiteral);

            if (constantField == null)
            {
                Patcher.Log.LogWarning($"No valid enum fields found in {enumName}.");
                continue;
            }

            // These two sets grow as fields are planned below, so later name and value checks also
            // see fields added in this pass.
            var existingFieldNames = new HashSet<string>(typeDefinition.Fields
                .Where(f => f.HasConstant && f.IsStatic && f.IsLiteral)
                .Select(f => f.Name));

            var existingFieldValues = new HashSet<int>(typeDefinition.Fields
                .Where(f => f.HasConstant && f.IsStatic && f.IsLiteral)
                .Select(f => Convert.ToInt32(f.Constant)));

            // Keyed by value, so the final loop adds fields in ascending value order and the probe
            // below can detect planned values.
            var valueFieldDictionary = new SortedDictionary<int, FieldDefinition>();
            // Names are sanitized and blank results dropped; names that sanitize to the same text
            // collapse into one entry.
            var pendingFields = userData[enumName].Select(f => f.Sanitize()).Where(f => !string.IsNullOrWhiteSpace(f)).ToHashSet();

            if (savedData.TryGetValue(enumName, out var savedFields))
            {
                var conflictingOrInvalidFieldNames = new List<string>();

                foreach (var savedField in savedFields)
                {
                    // Saved keys are sanitized for comparison, while removal below uses the raw
                    // key.
                    var savedFieldName = savedField.Key.Sanitize();

                    // A saved name that matches a built-in member is dropped from the saved data
                    // rather than added twice.
                    if (existingFieldNames.Contains(savedFieldName))
                    {
                        Patcher.Log.LogWarning($"Field name '{savedFieldName}' already exists in enum {enumName}. Skipping.");
                        conflictingOrInvalidFieldNames.Add(savedField.Key);
                        continue;
                    }
                    else if (existingFieldValues.Contains(savedField.Value))
                    {
                        // A saved value that collides with an existing member is dropped; if the
                        // name is still requested, the pending loop gives it a fresh value.
                        Patcher.Log.LogWarning($"Field value {savedField.Value} already exists in enum {enumName} for saved field '{savedFieldName}'. Assigning new value.");
                        conflictingOrInvalidFieldNames.Add(savedField.Key);
                        continue;
                    }

                    var newField = new FieldDefinition(savedFieldName, constantField.Attributes, typeDefinition)
                    {
                        Constant = savedField.Value
                    };

                    // Saved fields are restored even when no descriptor requests them any more, so
                    // their values stay reserved.
                    valueFieldDictionary[savedField.Value] = newField;
                    existingFieldNames.Add(savedFieldName);
                    existingFieldValues.Add(savedField.Value);
                }

                // Removal happens after the loop because changing a Dictionary while enumerating
                // it throws.
                foreach (var savedFieldName in conflictingOrInvalidFieldNames)
                {
                    savedFields.Remove(savedFieldName);
                    Patcher.Log.LogDebug($"Removed obsolete/conflicting saved field {savedFieldName} from enum {enumName}");
                }
            }

            foreach (var fieldName in pendingFields)
            {
                // A name already restored from saved data keeps its saved value instead of getting
                // a new one.
                if (valueFieldDictionary.Values.Any(f => f.Name == fieldName))
                {
                    continue;
                }

                if (existingFieldNames.Contains(fieldName))
                {
                    Patcher.Log.LogWarning($"Field name '{fieldName}' already exists in enum {enumName}. Skipping.");
                    continue;
                }

                // Linear probe upward until a value is neither a built-in member nor already
                // planned.
                while (existingFieldValues.Contains(currentValue) || valueFieldDictionary.ContainsKey(currentValue))
                {
                    currentValue++;
                }

                valueFieldDictionary[currentValue] = new FieldDefinition(fieldName, constantField.Attributes, typeDefinition)
                {
                    Constant = currentValue
                };

                // The new pair goes into the caller's saved data, so it is written out and reused
                // on the next run.
                var fieldDictionary = savedData.GetOrAdd(enumName, _ => []);
                fieldDictionary[fieldName] = currentValue;

                existingFieldNames.Add(fieldName);
                existingFieldValues.Add(currentValue);
            }

            // Fields are appended to the type only here, after all values are settled.
            foreach (var pair in valueFieldDictionary)
            {
                typeDefinition.Fields.Add(pair.Value);
                Patcher.Log.LogDebug($"Added field {pair.Value.Name} with value {pair.Key} to enum {typeDefinition.Name}");
            }

            Patcher.Log.LogInfo($"Patching for enum {enumName} complete. {valueFieldDictionary.Count} fields added.");
        }
    }
}
