using System;

namespace EnhancedPrefabLoader.API.Models;

/// <summary>
/// The seven card slots of a pack. Descriptors name slots by these names: a SlotWeights key is
/// one slot name or All (keys are sanitised, so a comma list there names no slot), while a
/// rarity's GuaranteedSlots may list several, comma-separated.
/// </summary>
[Flags]
public enum PackSlot
{
    /// <summary>No slot.</summary>
    None = 0,
    /// <summary>The first card.</summary>
    Slot1 = 1 << 0,
    /// <summary>The second card.</summary>
    Slot2 = 1 << 1,
    /// <summary>The third card.</summary>
    Slot3 = 1 << 2,
    /// <summary>The fourth card.</summary>
    Slot4 = 1 << 3,
    /// <summary>The fifth card.</summary>
    Slot5 = 1 << 4,
    /// <summary>The sixth card.</summary>
    Slot6 = 1 << 5,
    /// <summary>The seventh card.</summary>
    Slot7 = 1 << 6,
    /// <summary>Every slot.</summary>
    All = Slot1 | Slot2 | Slot3 | Slot4 | Slot5 | Slot6 | Slot7
}
