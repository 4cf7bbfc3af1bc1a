namespace EnhancedPrefabLoader.Core.Packs.PackGenerators;

/// <summary>
/// Parsed by name from a card pack's PackGenerationStrategy.
/// </summary>
internal enum PackGenerationStrategy
{
    AllRandom,
    AllRandomWeighted,
    Guaranteed,
    GodPack
}
