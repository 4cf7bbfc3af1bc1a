namespace EnhancedPrefabLoader.Core.Models.SaveData;

/// <summary>
/// The base of every save entry. It is concrete so that an entry whose "$type" was dropped still
/// reads back, as this bare type, and can be told apart from the typed entries.
/// </summary>
internal class EplBaseSaveData
{
}
