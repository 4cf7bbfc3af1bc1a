using System;

namespace EnhancedPrefabLoader.Shared.Enums;

/// <summary>
/// The restock shop tabs an item is listed in. Card packs and boxes are always TCG only.
/// </summary>
[Flags]
internal enum ItemFlags : byte
{
    None = 0,
    BoardGame = 1,
    Accessory = 2,
    Figurine = 4,
    TCG = 8
}
