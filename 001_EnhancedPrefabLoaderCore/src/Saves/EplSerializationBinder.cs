using System;
using System.Collections.Generic;
using EnhancedPrefabLoader.Core.Models.SaveData;
using Newtonsoft.Json.Serialization;

namespace EnhancedPrefabLoader.Core.Saves;

/// <summary>
/// A <see cref="ISerializationBinder"/> that restricts Json.NET type resolution to known EPL save types.
/// </summary>
/// <remarks>
/// <see cref="SaveData"/> keeps polymorphic save blocks in a dictionary, and the impacts of type info are:
/// <list type="bullet">
/// <item>
/// <description>
/// Without a binder, a save file could carry an arbitrary <c>$type</c> discriminator and force Json.NET to
/// instantiate any loaded type during deserialization. A binder is the single place to refuse anything
/// unexpected.
/// </description>
/// </item>
/// <item>
/// <description>
/// A binder also decouples the on-disk format from class identity. The short names below keep the save
/// files small and stay stable even if a type is moved or renamed.
/// </description>
/// </item>
/// </list>
/// </remarks>
internal class EplSerializationBinder : ISerializationBinder
{
    /// <summary>
    /// The two maps must mirror each other. A type listed in only one would either write a name
    /// that cannot be read back or be readable but never written.
    /// </summary>
    private readonly Dictionary<string, Type> nameToType = new()
    {
        { "item", typeof(ItemSaveData) },
        { "deco", typeof(DecoSaveData) },
        { "cardExpansion", typeof(CardExpansionSaveData) },
        { "savedata", typeof(SaveData) }
    };

    private readonly Dictionary<Type, string> typeToName = new()
    {
        { typeof(ItemSaveData), "item" },
        { typeof(DecoSaveData), "deco" },
        { typeof(CardExpansionSaveData), "cardExpansion" },
        { typeof(SaveData), "savedata" }
    };

    /// <summary>
    /// Resolves a serialized type discriminator.
    /// </summary>
    /// <remarks>
    /// Only known EPL types are accepted. A <c>$type</c> that names anything else throws, so nothing
    /// unexpected in a save file is ever deserialized.
    /// </remarks>
    public Type BindToType(string assemblyName, string typeName)
    {
        // The assembly name is ignored, so a short name resolves the same no matter which assembly
        // the file names.
        if (!nameToType.TryGetValue(typeName, out var type))
            throw new InvalidOperationException($"Unauthorized type resolution attempted for '{typeName}'.");

        return type;
    }

    /// <summary>
    /// Produces the discriminator written out for a type, or fails for types this binder does not own.
    /// </summary>
    /// <remarks>
    /// Throwing on an unknown type catches serializer misconfiguration the first time save data is
    /// written, rather than quietly emitting a type name that will not round-trip.
    /// </remarks>
    public void BindToName(Type serializedType, out string assemblyName, out string typeName)
    {
        // A null assembly name makes Json.NET write only the short name in $type.
        assemblyName = null;

        if (!typeToName.TryGetValue(serializedType, out typeName))
            throw new InvalidOperationException($"Cannot serialize unmapped type: {serializedType.Name}");
    }
}
