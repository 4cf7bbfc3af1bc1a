namespace EnhancedPrefabLoader.API.Services;

/// <summary>
/// Changes registered furniture. Both members throw <see cref="System.ArgumentException"/> for an
/// object that is not registered.
/// </summary>
public interface IFurnitureService
{
    /// <summary>
    /// Sets the shop level needed to buy the furniture.
    /// </summary>
    void SetLevelRequirement(EObjectType objectType, int level);

    /// <summary>
    /// Sets the furniture's shop price.
    /// </summary>
    void SetPrice(EObjectType objectType, float price);
}
