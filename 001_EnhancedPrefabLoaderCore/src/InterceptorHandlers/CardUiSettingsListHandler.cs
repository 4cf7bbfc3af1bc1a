/*
 * Returns UI settings for card expansion indices past the base count as a fresh CardUISetting
 * whose only set field is the expansion type resolved from the index.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class CardUiSettingsListHandler : BaseListHandler<CardUISetting>
{
    public CardUiSettingsListHandler()
    {
        AcceptedFieldNames.Add("MonsterData_ScriptableObject.m_CardUISettingList");
    }

    public override CardUISetting GetItem(List<CardUISetting> list, int index, string fieldName)
    {
        // A new object is built on every read, so changes made to it are not stored by this
        // handler.
        if (index >= CardExpansionTypeResolver.BaseExpansionTypeCount)
            return new CardUISetting
            {
                expansionType = CardExpansionTypeResolver.Resolve(index)
            };

        return list[index];
    }
}
