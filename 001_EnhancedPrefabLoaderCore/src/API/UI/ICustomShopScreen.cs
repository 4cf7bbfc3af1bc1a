namespace EnhancedPrefabLoader.API.UI;

/// <summary>
/// Marks the restock screen that shows the loader's custom phone shops.
/// </summary>
public interface ICustomShopScreen
{
}
