namespace EnhancedPrefabLoader.Core.Models.SaveData;

/// <summary>
/// How many of a mod decoration object or texture the player holds.
/// </summary>
internal class DecoSaveData : EplBaseSaveData, IResettable
{
    public int ItemCount { get; set; }

    public void Reset()
    {
        ItemCount = 0;
    }
}
