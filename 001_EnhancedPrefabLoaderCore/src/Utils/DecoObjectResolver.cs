namespace EnhancedPrefabLoader.Core.Utils;

/// <summary>
/// Maps an index into the game's deco lists back to a deco object. Indices of the game's own 184
/// deco objects and mod values (200000 and up) are the deco object itself; the slots appended after
/// the game's entries (184, 185, ...) stand for the registered mod deco objects in ascending order.
/// </summary>
internal static class DecoObjectResolver
{
    internal const int BaseDecoObjectCount = 184;
    private static readonly RegisteredEnumOrder<EDecoObject> registeredOrder = new();

    internal static EDecoObject Resolve(int index)
    {
        if (index >= BaseDecoObjectCount && index < RegisteredEnumOrder<EDecoObject>.ModEnumBase
            && registeredOrder.TryGetAt(index - BaseDecoObjectCount, EplRuntimeData.Assets.DecoLibrary.DecoObjectData.Keys, out var decoObject))
            return decoObject;

        return (EDecoObject)index;
    }
}
