namespace EnhancedPrefabLoader.Core.Uninstall;

/// <summary>
/// Removes one kind of a bundle's content from the running game and reports what was removed.
/// </summary>
internal interface IAssetRemovalStrategy
{
    RemovalResult RemoveAssets();
}
