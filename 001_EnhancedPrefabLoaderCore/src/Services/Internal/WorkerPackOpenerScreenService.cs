using EnhancedPrefabLoader.API.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Services.Internal;

/// <summary>
/// Applies EPL pack art to the worker pack opener screen.
/// </summary>
internal class WorkerPackOpenerScreenService
{
    /// <summary>
    /// Loads the correct pack icon for every panel on the given page. Panels without a matching item
    /// entry have any pending icon load cancelled.
    /// </summary>
    /// <param name="screen">The opener screen being set up.</param>
    /// <param name="pageIndex">The index of the page panels are being placed on.</param>
    internal void ApplyEplPackIcons(WorkerSetPackOpenerTypeOptionScreen screen, int pageIndex)
    {
        var panels = screen.m_WorkerPackTypeOptionPanelUIList;
        var packTypes = screen.m_CardPackItemTypeList;

        for (int i = 0; i < panels.Count; i++)
        {
            // The index is global across pages. For example, page 2 with 6 packs per page makes
            // panel 1 index 13.
            int packIndex = i + pageIndex * screen.m_PackPerPage;

            Image image = panels[i].m_Image;

            if (!image)
                continue;

            // Panels are reused for every page, so an icon load started for an earlier page must
            // not finish on a slot that holds no EPL pack.
            if (packIndex < packTypes.Count &&
                EplRuntimeData.Assets.ItemLibrary.ItemData.TryGetValue(packTypes[packIndex], out var packData))
                image.SetSpriteAsync(packData.Icon);
            else
                image.CancelPendingSpriteAsync();
        }
    }
}
