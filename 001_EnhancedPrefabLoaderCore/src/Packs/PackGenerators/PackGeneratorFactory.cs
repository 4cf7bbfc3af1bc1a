/*
 * Maps a PackGenerationStrategy to a new generator on each call, handing it the given
 * CardGenerationData. Any value not listed falls back to AllRandomPackGenerator, so an unknown
 * strategy still yields a pack.
 */
using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.Core.Models.Runtime;

namespace EnhancedPrefabLoader.Core.Packs.PackGenerators;

internal static class PackGeneratorFactory
{
    internal static IPackGenerator For(PackGenerationStrategy strategy, CardGenerationData generationData)
    {
        return strategy switch
        {
            PackGenerationStrategy.AllRandom => new AllRandomPackGenerator(generationData),
            PackGenerationStrategy.AllRandomWeighted => new WeightedAllRandomPackGenerator(generationData),
            PackGenerationStrategy.Guaranteed => new GuaranteedSlotPackGenerator(generationData),
            PackGenerationStrategy.GodPack => new GodPackGenerator(generationData),
            _ => new AllRandomPackGenerator(generationData),
        };
    }
}
