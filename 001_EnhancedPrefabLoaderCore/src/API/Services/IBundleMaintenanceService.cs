namespace EnhancedPrefabLoader.API.Services;

/// <summary>
/// Uninstall state and price resets of bundles.
/// </summary>
public interface IBundleMaintenanceService
{
    /// <summary>
    /// Determines whether a bundle has been uninstalled in the current game session.
    /// </summary>
    /// <param name="bundleId">The bundle ID to check.</param>
    /// <returns><see langword="true"/> if the bundle has been uninstalled; otherwise, <see langword="false"/>.</returns>
    bool IsUninstalled(string bundleId);

    /// <summary>
    /// Resets the prices of all assets from a bundle and refreshes the restock manager.
    /// </summary>
    /// <param name="bundleId">The bundle ID whose assets should have their prices reset.</param>
    /// <returns>True if any prices were reset.</returns>
    bool ResetPrices(string bundleId);
}
