/*
 * Replaces the rarity select screen's fixed grid with a flow layout and a nested menu. The layout
 * is set up lazily on the first OpenScreen after a load, and the menu is refilled for the chosen
 * expansion on every open. OpenScreen resolves the screen singleton. InitFlowLayoutGroup then
 * detaches the "AnyRarity_Button" as a hidden template and swaps the stock grid for a flow group
 * sized by the rarity-specific settings. The NestedMenu is then given the entries from
 * PopulateMainMenu. Setting IsLoaded to false drops the cached screen objects, while the template
 * and the one-time config handlers remain.
 */
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Components;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace EnhancedPrefabLoader.Core.Services.Internal;

internal class CardRaritySelectService
{
    // Screen elements
    private CardRaritySelectScreen screen;
    private FlowLayoutGroup flowLayoutGroup;
    private NestedMenu nestedMenuController;
    /// <summary>
    /// Detached template handed to NestedMenu.Setup. It survives unloads and is only replaced when
    /// a later init finds the named button.
    /// </summary>
    private Transform cloneableButton;

    // State tracking
    private bool isLoaded = false;
    /// <summary>
    /// Makes sure the three SettingChanged handlers are attached once per instance. They read the
    /// flowLayoutGroup field when fired, so they follow whichever group is current.
    /// </summary>
    private bool hasSubscribedToSettings = false;

    internal bool IsLoaded
    {
        get => isLoaded;
        set
        {
            isLoaded = value;
            // Unloading forces the next OpenScreen through each lazy-init branch again, while the
            // config handlers stay attached and skip updates while the group is null.
            if (!value)
            {
                // Clean up screen references when unloading
                screen = null;
                flowLayoutGroup = null;
                nestedMenuController = null;
            }
        }
    }

    internal void OpenScreen(ECardExpansionType expansionType)
    {
        // Lazy init
        if (!screen)
        {
            screen = CSingleton<CardRaritySelectScreen>.Instance;
        }

        // Initialize dynamic layout group and select panel
        if (!flowLayoutGroup)
        {
            // Order matters here: InitFlowLayoutGroup reads screen.m_ScreenGrp and sets
            // cloneableButton, and both are needed before the NestedMenu is set up below.
            flowLayoutGroup = InitFlowLayoutGroup();
        }

        // Init nested menu controller if required
        if (!nestedMenuController)
        {
            nestedMenuController = flowLayoutGroup.gameObject.AddComponent<NestedMenu>()
                              ?.Setup(flowLayoutGroup, cloneableButton);
        }

        // Refresh menu for current expansion type
        ControllerScreenUIExtension selectedObject = screen.GetComponent<ControllerScreenUIExtension>();
        if (nestedMenuController)
        {
            // The entries depend on expansionType, so the list is rebuilt on each open instead of
            // being cached with the layout.
            nestedMenuController.OnOpen(PopulateMainMenu(expansionType), selectedObject);
        }
    }

    private FlowLayoutGroup InitFlowLayoutGroup()
    {
        // Requires this fixed path under the screen group, since the lookups below use stockGrid
        // without a check.
        RectTransform stockGrid = screen.m_ScreenGrp.transform.Find("AnimGrp/Mask/UIGroup") as RectTransform;

        Transform anyRarityButton = stockGrid.Find("AnyRarity_Button");
        if (anyRarityButton is not null)
        {
            // Detaching the button before the grid is destroyed keeps the template alive, and
            // deactivating it keeps it hidden.
            anyRarityButton.transform.SetParent(null);
            anyRarityButton.gameObject.SetActive(false);
            cloneableButton = anyRarityButton;
        }

        // The group is created beside the grid and takes its sibling index and rect values, so it
        // fills the same slot and draw order.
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

        Vector2 buttonSize = EplRuntimeData.Config.RaritySelectButtonSizeEntry.Value;

        // Apply config to FlowLayoutGroup
        flowLayoutGroup.SpacingX = EplRuntimeData.Config.RaritySelectSpacingXEntry.Value;
        flowLayoutGroup.SpacingY = EplRuntimeData.Config.RaritySelectSpacingYEntry.Value;
        flowLayoutGroup.ChildWidth = buttonSize.x;
        flowLayoutGroup.ChildHeight = buttonSize.y;

        // Subscribe to settings changes (only once to avoid infinite accumulation)
        if (hasSubscribedToSettings)
        {
            // Later inits only reapply the current config values here, so reloads add no further
            // handlers.
            return flowLayoutGroup;
        }

        hasSubscribedToSettings = true;

        // Subscribe to spacing changes
        EplRuntimeData.Config.RaritySelectSpacingXEntry.SettingChanged += (_, _) => flowLayoutGroup?.SpacingX = EplRuntimeData.Config.RaritySelectSpacingXEntry.Value;

        EplRuntimeData.Config.RaritySelectSpacingYEntry.SettingChanged += (_, _) => flowLayoutGroup?.SpacingY = EplRuntimeData.Config.RaritySelectSpacingYEntry.Value;

        EplRuntimeData.Config.RaritySelectButtonSizeEntry.SettingChanged += (_, _) =>
        {
            if (flowLayoutGroup is not null)
            {
                Vector2 newButtonSize = EplRuntimeData.Config.RaritySelectButtonSizeEntry.Value;
                flowLayoutGroup.ChildWidth = newButtonSize.x;
                flowLayoutGroup.ChildHeight = newButtonSize.y;
            }
        };

        return flowLayoutGroup;
    }

    /// <summary>
    /// Puts "Any Rarity" first, mapped to -1, followed by one entry per rarity. Expansions found in
    /// the modded library use their own Rarities list in its stored order, and any other expansion
    /// gets the fixed Common, Rare, Epic and Legendary entries with the values 0 to 3.
    /// </summary>
    private List<NestedMenu.MenuEntry> PopulateMainMenu(ECardExpansionType expansionType)
    {
        // Start with "Any Rarity"
        var menuEntries = new List<NestedMenu.MenuEntry>
        {
            new NestedMenu.MenuEntry
            {
                Label = "Any Rarity", OnClick = () => { CSingleton<CardRaritySelectScreen>.Instance.OnPressButton(-1); }
            }
        };

        // Get rarities for current expansion
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out var expansionData))
        {
            // Fallback: standard rarity order for base expansions
            menuEntries.AddRange(new[]
            {
                new NestedMenu.MenuEntry { Label = "Common", OnClick = () => { CSingleton<CardRaritySelectScreen>.Instance.OnPressButton(0); } },
                new NestedMenu.MenuEntry { Label = "Rare", OnClick = () => { CSingleton<CardRaritySelectScreen>.Instance.OnPressButton(1); } },
                new NestedMenu.MenuEntry { Label = "Epic", OnClick = () => { CSingleton<CardRaritySelectScreen>.Instance.OnPressButton(2); } },
                new NestedMenu.MenuEntry { Label = "Legendary", OnClick = () => { CSingleton<CardRaritySelectScreen>.Instance.OnPressButton(3); } }
            });
            // For example, an expansion not in the library yields five entries: "Any Rarity" (-1)
            // and the four fixed ones.
            return menuEntries;
        }

        // Add rarities using the Rarities enum order
        menuEntries.AddRange(
            expansionData.Rarities.Select(rarity => new NestedMenu.MenuEntry
            {
                Label = rarity.ToString()
                                 .Prettierize(),
                OnClick = () => { CSingleton<CardRaritySelectScreen>.Instance.OnPressButton((int)rarity); }
            }));

        // For a modded expansion whose Rarities list holds three values, the menu has four
        // entries. Each label is the enum name passed through Prettierize, and each click sends
        // that rarity's int value.
        return menuEntries;
    }
}
