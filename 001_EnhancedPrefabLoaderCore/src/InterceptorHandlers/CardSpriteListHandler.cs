/*
 * Supplies card back and foil mask sprites for expansion indices past the game's base count, where
 * the game's list has no entry of its own.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class CardSpriteListHandler : BaseListHandler<Sprite>
{
    public CardSpriteListHandler()
    {
        AcceptedFieldNames.Add("MonsterData_ScriptableObject.m_CardBackImageList");
        AcceptedFieldNames.Add("MonsterData_ScriptableObject.m_CardFoilMaskImageList");
    }

    public override Sprite GetItem(List<Sprite> list, int index, string fieldName)
    {
        // Beyond the base count, the card back falls back to the list's first sprite and the foil
        // mask reads null.
        if (index >= CardExpansionTypeResolver.BaseExpansionTypeCount)
            return fieldName switch
            {
                "MonsterData_ScriptableObject.m_CardBackImageList" => list[0],
                _ => null
            };

        return list[index];
    }
}
