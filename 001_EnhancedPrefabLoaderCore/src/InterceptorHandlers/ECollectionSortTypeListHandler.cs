/*
 * Keeps the collection sorting method index for mod card expansions in the expansion library's
 * map, keyed by expansion type. Base expansion indices use the game's own list.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class ECollectionSortTypeListHandler : BaseListHandler<int>
{
    public ECollectionSortTypeListHandler()
    {
        AcceptedFieldNames.Add("CPlayerData.m_CollectionSortingMethodIndexList");
    }

    public override int GetItem(List<int> list, int index, string fieldName)
    {
        if (index >= CardExpansionTypeResolver.BaseExpansionTypeCount)
        {
            var expansionType = CardExpansionTypeResolver.Resolve(index);
            // A first read for an expansion with no stored index falls back to 3 and stores it.
            // Later reads then return the same value until SetItem replaces it.
            if (!EplRuntimeData.Assets.CardExpansionLibrary.CurrentExpansionToCurrentSort.TryGetValue(
                    expansionType,
                    out var sortIndex))
            {
                sortIndex = 3;
                EplRuntimeData.Assets.CardExpansionLibrary.CurrentExpansionToCurrentSort[expansionType] = sortIndex;
            }

            return sortIndex;
        }

        return list[index];
    }

    public override void SetItem(List<int> list, int index, int value, string fieldName)
    {
        if (index >= CardExpansionTypeResolver.BaseExpansionTypeCount)
        {
            var expansionType = CardExpansionTypeResolver.Resolve(index);
            // Indexer assignment adds a new entry or overwrites an existing one.
            EplRuntimeData.Assets.CardExpansionLibrary.CurrentExpansionToCurrentSort[expansionType] = value;

            return;
        }

        list[index] = value;
    }
}
