using System.Collections.Generic;

namespace EnhancedPrefabLoader.API.Models;

/// <summary>
/// One bundle's load report: its identity, its state, what it registered and the problems found.
/// The loader fills the lists while it loads the bundle; the read-only views show the same lists.
/// </summary>
public class BundleInfo
{
    internal readonly List<EItemType> itemTypes = new();
    internal readonly List<EObjectType> furnitureTypes = new();
    internal readonly List<EDecoObject> decoObjects = new();
    internal readonly List<ECardExpansionType> expansionTypes = new();
    internal readonly List<string> wallTextures = new();
    internal readonly List<string> floorTextures = new();
    internal readonly List<string> ceilingTextures = new();
    internal readonly List<string> errors = new();
    internal readonly List<string> warnings = new();

    /// <summary>
    /// The bundle's unique id, from its descriptor or derived from its name.
    /// </summary>
    public string BundleId { get; internal set; }

    /// <summary>
    /// The bundle's display name.
    /// </summary>
    public string Name { get; internal set; }

    /// <summary>
    /// The path of the bundle file.
    /// </summary>
    public string BundlePath { get; internal set; }

    /// <summary>
    /// False when validation rejected the bundle, which is then skipped. Starts true.
    /// </summary>
    public bool IsValid { get; internal set; } = true;

    /// <summary>
    /// True once the bundle's content has been processed.
    /// </summary>
    public bool IsLoaded { get; internal set; }

    /// <summary>
    /// The store items the bundle registered.
    /// </summary>
    public IReadOnlyList<EItemType> ItemTypes => itemTypes;

    /// <summary>
    /// The furniture objects the bundle registered.
    /// </summary>
    public IReadOnlyList<EObjectType> FurnitureTypes => furnitureTypes;

    /// <summary>
    /// The decoration objects the bundle registered.
    /// </summary>
    public IReadOnlyList<EDecoObject> DecoObjects => decoObjects;

    /// <summary>
    /// The card expansions the bundle registered, in load order.
    /// </summary>
    public IReadOnlyList<ECardExpansionType> ExpansionTypes => expansionTypes;

    /// <summary>
    /// The names of the wall textures the bundle registered.
    /// </summary>
    public IReadOnlyList<string> WallTextures => wallTextures;

    /// <summary>
    /// The names of the floor textures the bundle registered.
    /// </summary>
    public IReadOnlyList<string> FloorTextures => floorTextures;

    /// <summary>
    /// The names of the ceiling textures the bundle registered.
    /// </summary>
    public IReadOnlyList<string> CeilingTextures => ceilingTextures;

    /// <summary>
    /// Problems that kept the bundle, or part of it, from loading.
    /// </summary>
    public IReadOnlyList<string> Errors => errors;

    /// <summary>
    /// Problems the loader worked around.
    /// </summary>
    public IReadOnlyList<string> Warnings => warnings;
}
