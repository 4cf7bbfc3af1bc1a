/*
 * Treats two CardData values as equal when six fields match: foil, expansion, monster, border,
 * destiny and grade; IsEqual compares only these.
 */
namespace EnhancedPrefabLoader.Core.Extensions;

internal static class CardDataExtensions
{
    public static bool IsEqual(this CardData cardData, CardData other)
    {
        return cardData.isFoil == other.isFoil &&
               cardData.expansionType == other.expansionType &&
               cardData.monsterType == other.monsterType &&
               cardData.borderType == other.borderType &&
               cardData.isDestiny == other.isDestiny &&
               cardData.cardGrade == other.cardGrade;
    }
}
