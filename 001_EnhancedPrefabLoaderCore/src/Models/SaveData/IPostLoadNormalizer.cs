namespace EnhancedPrefabLoader.Core.Models.SaveData;

/// <summary>
/// A save entry that fits itself to the currently loaded content after a save file was read into
/// it. The key is the entry's save key, e.g. "ECardExpansionType:MyExpansion".
/// </summary>
internal interface IPostLoadNormalizer
{
    void NormalizeAfterLoad(string key);
}
