namespace EnhancedPrefabLoader.API.Assets;

/// <summary>
/// Custom phone shops registered by bundles.
/// </summary>
public interface IShopLibrary
{
}
