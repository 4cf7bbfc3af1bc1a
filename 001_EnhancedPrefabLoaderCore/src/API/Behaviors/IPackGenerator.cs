using System.Collections.Generic;

namespace EnhancedPrefabLoader.API.Behaviors;

/// <summary>
/// Draws the cards of one card pack.
/// </summary>
public interface IPackGenerator
{
    /// <summary>
    /// Returns the cards of one pack, drawn from the pool. Every returned card must be a card of
    /// the expansion.
    /// </summary>
    /// <param name="cardExpansion">The expansion the pack belongs to.</param>
    /// <param name="cardPool">Every card of the expansion; a copy the generator may change.</param>
    /// <param name="hasRandomFoils">Whether the expansion rolls foils per card.</param>
    List<MonsterData> GeneratePack(ECardExpansionType cardExpansion, List<MonsterData> cardPool, bool hasRandomFoils);
}
