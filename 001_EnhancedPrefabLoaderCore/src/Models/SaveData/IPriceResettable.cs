namespace EnhancedPrefabLoader.Core.Models.SaveData;

/// <summary>
/// A save entry whose generated prices can be cleared, so that the game generates them anew.
/// </summary>
internal interface IPriceResettable
{
    void ResetPrices();
}
