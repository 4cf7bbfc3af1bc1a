namespace EnhancedPrefabLoader.Core.Services.Internal;

/// <summary>
/// The one instance lives on EplServices. Streaming assets load themselves on first request
/// (StreamingAsset.GetAsync, through the BundleManager), so this service holds no state of its own.
/// </summary>
internal class StreamingAssetService
{
}
