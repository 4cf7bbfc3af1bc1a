namespace EnhancedPrefabLoader.Core.Models.SaveData;

/// <summary>
/// A save entry that can return to the state of a fresh registration.
/// </summary>
internal interface IResettable
{
    void Reset();
}
