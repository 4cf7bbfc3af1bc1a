/*
 * Replaces the card expansion select screen's fixed button grid with a flow layout and a nested
 * menu, built lazily on the first open after a load. OpenScreen resolves the screen singleton.
 * InitFlowLayoutGroup then pulls a template button out of the stock grid, swaps the grid for a
 * flow group and applies the configured spacing and button size. Finally a NestedMenu is attached
 * and given a freshly built entry list. Setting IsLoaded to false drops the cached screen objects
 * so the next open rebuilds them, while the template button and the one-time settings handlers
 * stay across reloads.
 */
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Components;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace EnhancedPrefabLoader.Core.Services.Internal;

internal class CardExpansionSelectService
{
    // Screen elements
    private CardExpansionSelectScreen screen;
    private FlowLayoutGroup flowLayoutGroup;
    private NestedMenu nestedMenuController;
    /// <summary>
    /// Detached stock button handed to NestedMenu.Setup as its button template. IsLoaded does not
    /// clear it, so if a later init finds no such button the earlier one is reused.
    /// </summary>
    private Transform cloneableButton;

    // State tracking
    private bool isLoaded = false;
    /// <summary>
    /// Makes sure the config SettingChanged handlers are added once per service instance. The
    /// handlers read the flowLayoutGroup field when they fire, so after a rebuild they update the
    /// new group.
    /// </summary>
    private bool hasSubscribedToSettings = false;

    internal bool IsLoaded
    {
        get => isLoaded;
        set
        {
            isLoaded = value;
            // Clearing these on unload sends the next OpenScreen through every lazy-init branch
            // again. The settings handlers stay attached and do nothing while flowLayoutGroup is
            // null.
            if (!value)
            {
                // Clean up screen references when unloading
                screen = null;
                flowLayoutGroup = null;
                nestedMenuController = null;
            }
        }
    }

    internal void OpenScreen()
    {
        // Lazy init
        if (!screen)
        {
            screen = CSingleton<CardExpansionSelectScreen>.Instance;
        }

        // Initialize dynamic layout group and select panel
        if (!flowLayoutGroup)
        {
            // Order matters here: screen must be set first because InitFlowLayoutGroup reads its
            // m_ScreenGrp. The flow group and cloneableButton must exist before the NestedMenu is
            // set up.
            flowLayoutGroup = InitFlowLayoutGroup();
        }

        // Init nested menu controller if required
        if (!nestedMenuController)
        {
            // The NestedMenu lives on the flow group's GameObject, so it shares that object's
            // lifetime. The Unity null checks here also treat destroyed objects as missing.
            nestedMenuController = flowLayoutGroup.gameObject.AddComponent<NestedMenu>()
                              ?.Setup(flowLayoutGroup, cloneableButton);
        }

        ControllerScreenUIExtension selectedObject = screen.GetComponent<ControllerScreenUIExtension>();
        if (nestedMenuController)
        {
            // The entry list is rebuilt on every open, so expansions or generic entries added
            // since the last open appear without reinitialising the layout.
            nestedMenuController.OnOpen(PopulateMainMenu(), selectedObject);
        }
    }

    private FlowLayoutGroup InitFlowLayoutGroup()
    {
        // Requires this fixed path under the screen group, since the calls below use stockGrid
        // without a check.
        RectTransform stockGrid = screen.m_ScreenGrp.transform.Find("AnimGrp/Mask/UIGroup") as RectTransform;

        Transform tetramonButton = stockGrid.Find("Tetramon_Button");
        if (tetramonButton is not null)
        {
            // Detaching it before the grid is destroyed keeps the template alive. Deactivating it
            // keeps the parentless copy hidden.
            tetramonButton.transform.SetParent(null);
            tetramonButton.gameObject.SetActive(false);
            cloneableButton = tetramonButton;
        }

        // The group is created under the grid's parent and then given the grid's sibling index and
        // rect values, so it takes the same slot and draw order the grid had.
        GameObject flowGroup = FlowLayoutGroup.Create(stockGrid.parent);
        flowLayoutGroup = flowGroup.GetComponentInChildren<FlowLayoutGroup>(true);

        // Copy parent transform
        RectTransform flowRect = flowGroup.GetComponent<RectTransform>();
        flowRect.SetSiblingIndex(stockGrid.GetSiblingIndex());
        flowRect.anchorMin = stockGrid.anchorMin;
        flowRect.anchorMax = stockGrid.anchorMax;
        flowRect.pivot = stockGrid.pivot;
        flowRect.anchoredPosition = stockGrid.anchoredPosition;
        flowRect.sizeDelta = stockGrid.sizeDelta;
        flowRect.localScale = stockGrid.localScale;
        flowRect.offsetMin = stockGrid.offsetMin;
        flowRect.offsetMax = stockGrid.offsetMax;

        // Delete original grid
        Object.Destroy(stockGrid.gameObject);

        Vector2 buttonSize = EplRuntimeData.Config.CardExpansionSelectButtonSizeEntry.Value;

        // Apply config to FlowLayoutGroup
        flowLayoutGroup.SpacingX = EplRuntimeData.Config.CardExpansionSelectSpacingXEntry.Value;
        flowLayoutGroup.SpacingY = EplRuntimeData.Config.CardExpansionSelectSpacingYEntry.Value;
        flowLayoutGroup.ChildWidth = buttonSize.x;
        flowLayoutGroup.ChildHeight = buttonSize.y;

        // Subscribe to settings changes (only once to avoid infinite accumulation)
        if (hasSubscribedToSettings)
        {
            // Later inits only reapply the current config values. Returning here avoids adding
            // another set of handlers on every reload.
            return flowLayoutGroup;
        }

        hasSubscribedToSettings = true;

        // Subscribe to spacing changes
        EplRuntimeData.Config.CardExpansionSelectSpacingXEntry.SettingChanged += (_, _) =>
        {
            // Checked when the event fires because the field is nulled on unload and may not have
            // been rebuilt yet.
            if (flowLayoutGroup is not null)
            {
                flowLayoutGroup.SpacingX = EplRuntimeData.Config.CardExpansionSelectSpacingXEntry.Value;
            }
        };

        EplRuntimeData.Config.CardExpansionSelectSpacingYEntry.SettingChanged += (_, _) =>
        {
            if (flowLayoutGroup is not null)
            {
                flowLayoutGroup.SpacingY = EplRuntimeData.Config.CardExpansionSelectSpacingYEntry.Value;
            }
        };

        EplRuntimeData.Config.CardExpansionSelectButtonSizeEntry.SettingChanged += (_, _) =>
        {
            if (flowLayoutGroup is not null)
            {
                Vector2 newButtonSize = EplRuntimeData.Config.CardExpansionSelectButtonSizeEntry.Value;
                flowLayoutGroup.ChildWidth = newButtonSize.x;
                flowLayoutGroup.ChildHeight = newButtonSize.y;
            }
        };

        return flowLayoutGroup;
    }

    /// <summary>
    /// Builds the list in a fixed order: base game expansions, then modded ones, then generic
    /// entries. Each OnClick looks up the screen singleton at click time and passes the expansion's
    /// enum value as an int.
    /// </summary>
    private List<NestedMenu.MenuEntry> PopulateMainMenu()
    {
        // Add base game group
        List<NestedMenu.MenuEntry> mainMenuObjects = CardExpansionLibrary.BaseExpansionTypes.Select(expansion =>
            new NestedMenu.MenuEntry { Label = InventoryBase.GetCardExpansionName(expansion), OnClick = () => { CSingleton<CardExpansionSelectScreen>.Instance.OnPressButton((int)expansion); } })
            .ToList();

        // Add modded expansions, creating submenus for categorized expansions
        var moddedGroup = EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData
            .GroupBy(kvp => kvp.Value.MenuCategory)
            .Select(group => !string.IsNullOrWhiteSpace(group.Key)
                ? new List<NestedMenu.MenuEntry>
                {
                    new()
                    {
                        // A non-blank MenuCategory becomes one entry whose submenu holds that
                        // category's expansions, while null or whitespace categories are flattened
                        // into top-level entries. Groups keep the order in which their keys first
                        // appear, so A in "X", uncategorised B and C in "X" give "X" with submenu
                        // A, C, followed by B.
                        Label = group.Key,
                        SubMenu = group.Select(kvp => new NestedMenu.MenuEntry
                            {
                                Label = kvp.Value.Name,
                                OnClick = () => CSingleton<CardExpansionSelectScreen>.Instance.OnPressButton((int)kvp.Key)
                            })
                            .ToList()
                    }
                }
                : group.Select(kvp => new NestedMenu.MenuEntry
                {
                    Label = kvp.Value.Name,
                    OnClick = () => CSingleton<CardExpansionSelectScreen>.Instance.OnPressButton((int)kvp.Key)
                }))
            .SelectMany(x => x);

        // Modded entries follow the base ones, and the generic entries from MenuService come after
        // them and end the list.
        mainMenuObjects.AddRange(moddedGroup);

        // Add "Generic" expansion entries
        mainMenuObjects.AddRange(EplRuntimeData.Services.MenuService.GenericExpansionEntries);

        return mainMenuObjects;
    }
}
