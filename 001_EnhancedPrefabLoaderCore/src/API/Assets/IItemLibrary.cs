namespace EnhancedPrefabLoader.API.Assets;

/// <summary>
/// Store items registered by bundles.
/// </summary>
public interface IItemLibrary
{
}
