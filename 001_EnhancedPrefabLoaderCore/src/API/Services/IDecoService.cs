namespace EnhancedPrefabLoader.API.Services;

/// <summary>
/// Changes registered decorations. Both members throw <see cref="System.ArgumentException"/> for an
/// object that is not registered.
/// </summary>
public interface IDecoService
{
    /// <summary>
    /// Sets the shop level needed to buy the decoration.
    /// </summary>
    void SetLevelRequirement(EDecoObject decoObject, int level);

    /// <summary>
    /// Sets the decoration's shop price.
    /// </summary>
    void SetPrice(EDecoObject decoObject, float price);
}
