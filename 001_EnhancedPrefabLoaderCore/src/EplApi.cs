/*
 * Implements IEplApi by forwarding every member to the static EplRuntimeData, so each read returns
 * the current runtime state rather than a copy taken at construction.
 */
using EnhancedPrefabLoader.API;
using EnhancedPrefabLoader.API.Assets;
using EnhancedPrefabLoader.API.Events;
using EnhancedPrefabLoader.API.Registry;
using EnhancedPrefabLoader.API.Services;

namespace EnhancedPrefabLoader.Core;

internal class EplApi : IEplApi
{
    public bool IsBundleLoadingComplete => EplRuntimeData.IsBundleLoadingComplete;
    public IBundleRegistry BundleRegistry => EplRuntimeData.Assets.BundleRegistry;
    public IEplAssets Assets => EplRuntimeData.Assets;
    public IEplServices Services => EplRuntimeData.Services;
    public IEplEvents Events => EplRuntimeData.Events;
}
