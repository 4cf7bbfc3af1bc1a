/*
 * Turns a card save index into CardData: expansions found in the modded library copy the monster's
 * stored card data, and other expansions derive foil and border from the index. Destiny and grade
 * always come from the caller.
 */
#nullable enable


namespace EnhancedPrefabLoader.Core.Cards;

internal static class CardDataFactory
{
    internal static CardData Create(int cardIndex, ECardExpansionType expansionType, bool isDestiny, int cardGrade)
    {
        var monsterType = CPlayerData.GetMonsterTypeFromCardSaveIndex(cardIndex, expansionType);
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out var expansionData))
        {
            return new CardData
            {
                monsterType = monsterType,
                isFoil = cardIndex % CPlayerData.GetCardAmountPerMonsterType(expansionType, true) >= CPlayerData.GetCardAmountPerMonsterType(expansionType,false),
                borderType = (ECardBorderType)(cardIndex % CPlayerData.GetCardAmountPerMonsterType(expansionType, false)),
                isDestiny = isDestiny,
                expansionType = expansionType,
                cardGrade = cardGrade
            };
        }
        var data = expansionData.Cards[monsterType].ToCardData();
        if (expansionData.HasRandomFoils)
        {
            data.isFoil = (cardIndex & 1) == 1;
        }
        data.isDestiny = isDestiny;
        data.cardGrade = cardGrade;
        return data; 
    }
}
