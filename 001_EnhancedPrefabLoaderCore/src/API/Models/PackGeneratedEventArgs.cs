using System.Collections.Generic;

namespace EnhancedPrefabLoader.API.Models;

/// <summary>
/// A pack that has been generated.
/// </summary>
public class PackGeneratedEventArgs
{
    /// <summary>
    /// The pack item being opened.
    /// </summary>
    public EItemType Pack { get; set; }

    /// <summary>
    /// Whether this pack was a god pack.
    /// </summary>
    public bool IsGodPack { get; set; }

    /// <summary>
    /// The pack's cards. This is the list handed out, so changes to it change the pack.
    /// </summary>
    public List<CardData> Cards { get; set; }
}
