namespace EnhancedPrefabLoader.Core.Utils;

/// <summary>
/// Maps an index into the game's per-expansion lists back to an expansion type. Indices of the
/// game's own 8 expansion slots and mod values (200000 and up) are the expansion type itself; the
/// slots after the game's entries (8, 9, ...) stand for the registered mod expansions in ascending
/// order.
/// </summary>
internal static class CardExpansionTypeResolver
{
    internal const int BaseExpansionTypeCount = 8;
    private static readonly RegisteredEnumOrder<ECardExpansionType> registeredOrder = new();

    internal static ECardExpansionType Resolve(int index)
    {
        if (index >= BaseExpansionTypeCount && index < RegisteredEnumOrder<ECardExpansionType>.ModEnumBase
            && registeredOrder.TryGetAt(index - BaseExpansionTypeCount, EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.Keys, out var expansionType))
            return expansionType;

        return (ECardExpansionType)index;
    }
}
