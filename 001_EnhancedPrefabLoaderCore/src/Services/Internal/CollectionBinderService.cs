/*
 * Replaces the collection binder's expansion-select button column with a flow layout driven by a
 * nested menu, and fills that menu with base expansions, graded cards, custom expansions and mod
 * entries. OpenScreen is the entry point. It caches the binder UI, builds the layout once through
 * InitFlowLayoutGroup, attaches a NestedMenu to that layout, then opens the menu with a fresh list
 * from PopulateMainMenu. The layout takes its spacing and button size from config and follows
 * later config changes.
 */
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static EnhancedPrefabLoader.Core.Components.NestedMenu;

namespace EnhancedPrefabLoader.Core.Services.Internal;

internal class CollectionBinderService
{
    private CollectionBinderUI collectionBinderUI;
    private FlowLayoutGroup flowLayoutGroup;
    private NestedMenu nestedMenuController;
    /// <summary>
    /// The vanilla expansion button taken out of the old column, handed to NestedMenu.Setup
    /// together with the new layout.
    /// </summary>
    private Transform cloneableButton;

    private bool isLoaded;
    /// <summary>
    /// Makes sure the config handlers are added only once per service, even if the layout is
    /// rebuilt. The handlers read the flowLayoutGroup field when they fire, so they always act on
    /// the current layout.
    /// </summary>
    private bool hasSubscribedToSettings;

    internal bool IsLoaded
    {
        get => isLoaded;
        // Setting false clears the UI, layout and menu references, so each null check in
        // OpenScreen rebuilds its object on the next call. The stored button template is kept.
        set
        {
            isLoaded = value;
            if (!value)
            {
                collectionBinderUI = null;
                flowLayoutGroup = null;
                nestedMenuController = null;
            }
        }
    }

    internal List<ECardExpansionType> Buttons { get; set; } = [];

    internal void OpenScreen(CollectionBinderUI collectionBinderUI)
    {
        if (!this.collectionBinderUI)
        {
            this.collectionBinderUI = collectionBinderUI;
        }

        if (!flowLayoutGroup)
        {
            flowLayoutGroup = InitFlowLayoutGroup();
        }

        if (!nestedMenuController)
        {
            nestedMenuController = flowLayoutGroup.gameObject.AddComponent<NestedMenu>()?.Setup(flowLayoutGroup, cloneableButton);
        }

        var menu = collectionBinderUI.GetComponent<ControllerScreenUIExtension>();

        if (nestedMenuController)
        {
            // The entry list is rebuilt on every open, so newly added expansions or mod entries
            // appear without recreating the menu.
            nestedMenuController.OnOpen(PopulateMainMenu(), menu, true);
        }
    }

    private FlowLayoutGroup InitFlowLayoutGroup()
    {
        // The new layout takes the place of the expansion-select screen's Mask/UIGroup, which
        // holds the vanilla buttons.
        var rightButtons = collectionBinderUI.m_ExpansionSelectScreen.transform.Find("Mask/UIGroup") as RectTransform;

        // Eject vanilla buttons
        if (rightButtons.Find("Tetramon_Button") is { } tetramonButton)
        {
            // The button is detached and hidden rather than destroyed, so it survives the Destroy
            // of its old parent below and can still be passed to the nested menu.
            tetramonButton.transform.SetParent(null);
            tetramonButton.gameObject.SetActive(false);
            cloneableButton = tetramonButton;
        }

        var go = FlowLayoutGroup.Create(rightButtons.parent, true);
        flowLayoutGroup = go.GetComponentInChildren<FlowLayoutGroup>(true);

        var layoutRect = go.GetComponent<RectTransform>();
        // Copying the sibling index, anchors, pivot, position, size, scale and offsets gives the
        // new layout the old group's rectangle and draw order.
        layoutRect.SetSiblingIndex(rightButtons.GetSiblingIndex());
        layoutRect.anchorMin = rightButtons.anchorMin;
        layoutRect.anchorMax = rightButtons.anchorMax;
        layoutRect.pivot = rightButtons.pivot;
        layoutRect.anchoredPosition = rightButtons.anchoredPosition;
        layoutRect.sizeDelta = rightButtons.sizeDelta;
        layoutRect.localScale = rightButtons.localScale;
        layoutRect.offsetMin = rightButtons.offsetMin;
        layoutRect.offsetMax = rightButtons.offsetMax;

        // Cleanup
        UnityEngine.Object.Destroy(rightButtons.gameObject);

        // The x value of the size entry is the button width and the y value is its height.
        var size = EplRuntimeData.Config.CollectionBinderButtonSizeEntry.Value;

        flowLayoutGroup.SpacingX = EplRuntimeData.Config.CollectionBinderSpacingXEntry.Value;
        flowLayoutGroup.SpacingY = EplRuntimeData.Config.CollectionBinderSpacingYEntry.Value;
        flowLayoutGroup.ChildWidth = size.x;
        flowLayoutGroup.ChildHeight = size.y;

        if (!hasSubscribedToSettings)
        {
            hasSubscribedToSettings = true;
            EplRuntimeData.Config.CollectionBinderSpacingXEntry.SettingChanged += (_, _) =>
            {
                if (flowLayoutGroup is not null)
                {
                    flowLayoutGroup.SpacingX = EplRuntimeData.Config.CollectionBinderSpacingXEntry.Value;
                }
            };

            EplRuntimeData.Config.CollectionBinderSpacingYEntry.SettingChanged += (_, _) =>
            {
                if (flowLayoutGroup is not null) {
                    flowLayoutGroup.SpacingY = EplRuntimeData.Config.CollectionBinderSpacingYEntry.Value;
                }
            };

            // A size change sets the size the layout gives its buttons.
            EplRuntimeData.Config.CollectionBinderButtonSizeEntry.SettingChanged += (_, _) =>
            {
                var size = EplRuntimeData.Config.CollectionBinderButtonSizeEntry.Value;
                if (flowLayoutGroup is not null)
                {
                    flowLayoutGroup.ChildWidth = size.x;
                    flowLayoutGroup.ChildHeight = size.y;
                }
            };
        }

        return flowLayoutGroup;
    }

    /// <summary>
    /// Entries come in this order: each base expansion, then Graded Cards, then custom expansions
    /// grouped by MenuCategory, then mod-registered entries. GroupBy keeps first-seen order. For
    /// example, custom expansions A (no category), B ('Promo') and C ('Promo') give entry A, then
    /// one 'Promo' submenu holding B and C.
    /// </summary>
    private List<MenuEntry> PopulateMainMenu()
    {
        List<MenuEntry> mainMenu = [
            .. CardExpansionLibrary.BaseExpansionTypes.Select(expansion => new MenuEntry
            {
                Label = InventoryBase.GetCardExpansionName(expansion),
                OnClick = () => collectionBinderUI.OnPressSwitchExpansion((int)expansion)
            }),
            new MenuEntry
            {
                Label = "Graded Cards",
                OnClick = () => collectionBinderUI.OnPressSwitchToGradedAlbum()
            },
            .. EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData
                .GroupBy(kvp => kvp.Value.MenuCategory)
                .SelectMany(group =>
                {
                    // A null, empty or whitespace category counts as no category.
                    if (string.IsNullOrWhiteSpace(group.Key))
                    {
                        // Treat the expansion as a base-level entry
                        return group.Select(kvp => new MenuEntry
                        {
                            Label = kvp.Value.Name,
                            OnClick = () => collectionBinderUI.OnPressSwitchExpansion((int)kvp.Key)
                        });
                    }

                    // One submenu for each menu category
                    return [new MenuEntry
                    {
                        Label = group.Key,
                        SubMenu = group.Select(kvp => new MenuEntry
                        {
                            Label = kvp.Value.Name,
                            OnClick = () => collectionBinderUI.OnPressSwitchExpansion((int)kvp.Key)
                        }).ToList()
                    }];
                }),
        ];

        // Add mod buttons
        mainMenu.AddRange(EplRuntimeData.Services.MenuService.BinderExpansionEntries);

        return mainMenu;
    }
}
