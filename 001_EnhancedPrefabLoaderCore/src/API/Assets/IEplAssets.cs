namespace EnhancedPrefabLoader.API.Assets;

/// <summary>
/// The registered content, one library per kind. Each property returns the live library.
/// </summary>
public interface IEplAssets
{
    /// <summary>
    /// Card expansions, their cards and their art.
    /// </summary>
    ICardExpansionLibrary CardExpansions { get; }

    /// <summary>
    /// Furniture objects.
    /// </summary>
    IFurnitureLibrary Furniture { get; }

    /// <summary>
    /// Store items.
    /// </summary>
    IItemLibrary Items { get; }

    /// <summary>
    /// Decoration objects.
    /// </summary>
    IDecoLibrary Deco { get; }

    /// <summary>
    /// Custom phone shops.
    /// </summary>
    IShopLibrary Shops { get; }
}
