namespace EnhancedPrefabLoader.Core.Utils;

/// <summary>
/// Maps an index into the game's per-item lists back to an item type. Indices of the game's own 130
/// item types and mod values (200000 and up) are the item type itself; the slots appended after the
/// game's entries (130, 131, ...) stand for the registered mod items in ascending order.
/// </summary>
internal static class ItemTypeResolver
{
    internal const int BaseItemTypeCount = 130;
    private static readonly RegisteredEnumOrder<EItemType> registeredOrder = new();

    internal static EItemType Resolve(int index)
    {
        if (index >= BaseItemTypeCount && index < RegisteredEnumOrder<EItemType>.ModEnumBase
            && registeredOrder.TryGetAt(index - BaseItemTypeCount, EplRuntimeData.Assets.ItemLibrary.ItemData.Keys, out var itemType))
            return itemType;

        return (EItemType)index;
    }
}
