/*
 * Builds a read-only panel in the Settings screen that shows the details of one bundle picked from
 * a dropdown, and keeps it current. Build clones a label-row template into rows for status, id and
 * counts, adds an expansion dropdown and an issues list, then fills them. After that, changing the
 * bundle dropdown runs UpdateBundleInfo, which rewrites every row from the registry's BundleInfo,
 * and changing the expansion dropdown recounts cards. The bundle options are mirrored in
 * dropdownBundleIds so a selected index maps back to an id, and that mapping only changes when
 * RefreshDropdownOptions runs. Any UI reference may be missing, so writes go through null-checked
 * paths.
 */
using System.Collections.Generic;
using System.Linq;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Components;
using EnhancedPrefabLoader.Core.Registry;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Settings;

/// <summary>
/// Builds the bundle info panel inside the Settings screen.
/// </summary>
internal class BundleInfoPanel
{
    /// <summary>
    /// Used for the status text and for error rows in the issues list.
    /// </summary>
    private static readonly Color ErrorColor = new(1f, 0.42f, 0.42f);

    /// <summary>
    /// Used for the status text and for warning rows when a bundle has warnings but no errors.
    /// </summary>
    private static readonly Color WarningColor = new(1f, 0.79f, 0.3f);

    /// <summary>
    /// Bundle ids in the same order as the bundle dropdown's options, so dropdown value i maps to
    /// entry i.
    /// </summary>
    private readonly List<string> dropdownBundleIds = [];

    private Transform parent;
    private GameObject labelTemplate;

    private TMP_Dropdown bundleDropdown;

    private TextMeshProUGUI statusValue;
    private TextMeshProUGUI bundleIdValue;
    private TextMeshProUGUI itemCountValue;
    private TextMeshProUGUI furnitureCountValue;
    private TextMeshProUGUI decoCountValue;
    private TextMeshProUGUI textureCountValue;
    private TextMeshProUGUI expansionCountValue;
    private TextMeshProUGUI cardCountValue;
    private GameObject expansionDropdownRow;
    private TMP_Dropdown expansionDropdown;

    private GameObject issuesPanel;
    private FlowLayoutGroup issuesFlow;

    /// <summary>
    /// Restored on the status value when a bundle has no errors or warnings. It is taken from the
    /// first created row so it matches the template, and stays white if that row is missing.
    /// </summary>
    private Color defaultValueColor = Color.white;

    /// <summary>
    /// Must run first, because it stores the parent and template that CreateLabelRow and
    /// AddIssueRow need. The bundle dropdown is wired even without rowTemplate, but then no info
    /// rows exist. Rows appear in call order, so the expansion dropdown sits between the Card
    /// Expansions and Cards rows.
    /// </summary>
    internal void Build(Transform screenParent, Transform bundleDropdownRow, GameObject rowTemplate, GameObject dropdownRowTemplate)
    {
        parent = screenParent;
        labelTemplate = rowTemplate;

        SetupBundleDropdown(bundleDropdownRow);

        if (!rowTemplate)
        {
            return;
        }

        // The status row is created first so its untouched value color can be captured before
        // UpdateStatusRow recolors it.
        TextMeshProUGUI statusTmp = CreateLabelRow("Status:");
        if (statusTmp)
        {
            defaultValueColor = statusTmp.color;
        }

        statusValue = statusTmp;
        bundleIdValue = CreateLabelRow("Bundle ID:");
        itemCountValue = CreateLabelRow("Items:");
        furnitureCountValue = CreateLabelRow("Furniture:");
        decoCountValue = CreateLabelRow("Deco Objects:");
        textureCountValue = CreateLabelRow("Textures:");
        expansionCountValue = CreateLabelRow("Card Expansions:");

        CreateExpansionDropdown(dropdownRowTemplate);

        cardCountValue = CreateLabelRow("Cards:");
        CreateIssuesPanel();

        // Fills the rows for whichever bundle the dropdown currently selects.
        UpdateBundleInfo();
    }

    /// <summary>
    /// Rebuilds the options from the registry's keys and adds a suffix to uninstalled bundles. The
    /// id list is rewritten in the same order so GetSelectedBundleId stays aligned with the
    /// options.
    /// </summary>
    internal void RefreshDropdownOptions()
    {
        if (!bundleDropdown)
        {
            return;
        }

        BundleRegistry registry = EplRuntimeData.Assets.BundleRegistry;
        EnhancedPrefabLoader.Core.Services.Internal.BundleMaintenanceService maintenanceService = EplRuntimeData.Services.BundleMaintenanceService;

        dropdownBundleIds.Clear();
        dropdownBundleIds.AddRange(registry.BundleInfo.Keys);

        bundleDropdown.ClearOptions();
        bundleDropdown.AddOptions(dropdownBundleIds
            .Select(id => {
                string name = registry.BundleInfo[id].Name;
                return new TMP_Dropdown.OptionData(maintenanceService.IsUninstalled(id) ? name + " (uninstalled)" : name);
            })
            .ToList());
    }

    /// <summary>
    /// Returns without touching the rows when nothing is selected or the id is no longer
    /// registered, so the previous values stay visible.
    /// </summary>
    internal void UpdateBundleInfo()
    {
        string bundleId = GetSelectedBundleId();
        if (bundleId == null || !EplRuntimeData.Assets.BundleRegistry.BundleInfo.TryGetValue(bundleId, out BundleInfo info))
        {
            return;
        }

        UpdateStatusRow(bundleId, info);

        SetValue(bundleIdValue, info.BundleId);
        SetValue(itemCountValue, info.ItemTypes.Count.ToString());
        SetValue(furnitureCountValue, info.FurnitureTypes.Count.ToString());
        SetValue(decoCountValue, info.DecoObjects.Count.ToString());

        // For example, 3 wall, 2 floor and 0 ceiling textures show "5 (Wall: 3, Floor: 2, Ceiling:
        // 0)".
        var textureCount = info.WallTextures.Count + info.FloorTextures.Count + info.CeilingTextures.Count;
        SetValue(textureCountValue, $"{textureCount} (Wall: {info.WallTextures.Count}, Floor: {info.FloorTextures.Count}, Ceiling: {info.CeilingTextures.Count})");

        PopulateExpansionDropdown(info);
        UpdateIssuesList(info);
    }

    internal string GetSelectedBundleId()
    {
        if (!bundleDropdown)
        {
            return null;
        }

        // An index outside the id list, such as 0 while the registry is empty, yields null.
        var index = bundleDropdown.value;

        return index >= 0 && index < dropdownBundleIds.Count ? dropdownBundleIds[index] : null;
    }

    private void SetupBundleDropdown(Transform bundleDropdownRow)
    {
        if (!bundleDropdownRow)
        {
            return;
        }

        // The row passed in is a dropdown row whose child is still named "Currency Dropdown".
        TMP_Dropdown dropdown = bundleDropdownRow.Find("Currency Dropdown")?.GetComponent<TMP_Dropdown>();
        if (!dropdown)
        {
            return;
        }

        bundleDropdown = dropdown;
        // A new event object replaces any listeners the dropdown already carried, so only this
        // panel reacts to selection changes.
        bundleDropdown.onValueChanged = new TMP_Dropdown.DropdownEvent();
        RefreshDropdownOptions();
        bundleDropdown.onValueChanged.AddListener(_ => UpdateBundleInfo());
    }

    /// <summary>
    /// Clones the template under parent and writes the label. It returns the cleared "ValueText"
    /// child if there is one. Otherwise it returns the row's own text, and later SetValue calls
    /// then overwrite the label itself.
    /// </summary>
    private TextMeshProUGUI CreateLabelRow(string labelText)
    {
        GameObject go = Object.Instantiate(labelTemplate, parent);
        go.name = labelText;
        go.SetActive(true);

        TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
        tmp.text = labelText;

        TextMeshProUGUI valueTmp = go.transform.Find("ValueText")?.GetComponent<TextMeshProUGUI>();
        if (valueTmp)
        {
            valueTmp.text = string.Empty;
        }

        return valueTmp ?? tmp;
    }

    private void CreateExpansionDropdown(GameObject dropdownRowTemplate)
    {
        if (!parent || !dropdownRowTemplate)
        {
            return;
        }

        // The row starts hidden. PopulateExpansionDropdown shows it only for bundles that define
        // expansions.
        expansionDropdownRow = Object.Instantiate(dropdownRowTemplate, parent);
        expansionDropdownRow.name = "ExpansionDropdown";
        expansionDropdownRow.SetActive(false);

        GameObject row = expansionDropdownRow;

        Localize localize = row.GetComponent<Localize>();
        if (localize)
        {
            localize.Term = "Card Expansion";
        }

        Transform currencyDropdownTransform = row.transform.Find("Currency Dropdown");
        if (currencyDropdownTransform)
        {
            currencyDropdownTransform.name = "Expansion Dropdown";
            expansionDropdown = currencyDropdownTransform.GetComponent<TMP_Dropdown>();

            TextMeshProUGUI labelTmp = currencyDropdownTransform.Find("Label")?.GetComponent<TextMeshProUGUI>();
            if (labelTmp)
            {
                // Binds the dropdown's caption to the clone's Label child so the selected
                // expansion shows there.
                expansionDropdown.captionText = labelTmp;
            }

            // A fresh event and empty options stop the clone from inheriting the template's
            // handlers or entries. Selection changes only recount cards.
            expansionDropdown.onValueChanged = new TMP_Dropdown.DropdownEvent();
            expansionDropdown.ClearOptions();
            expansionDropdown.onValueChanged.AddListener(_ => UpdateCardCount());
        }
    }

    private void CreateIssuesPanel()
    {
        if (!parent)
        {
            return;
        }

        issuesPanel = FlowLayoutGroup.Create(parent, true);
        issuesPanel.name = "BundleIssuesPanel";

        LayoutElement layoutElement = issuesPanel.AddComponent<LayoutElement>();
        layoutElement.preferredHeight = 180f;
        layoutElement.flexibleWidth = 1f;

        // The flow component is looked up on the created object or any child, including inactive
        // ones.
        issuesFlow = issuesPanel.GetComponentInChildren<FlowLayoutGroup>(true);
        if (issuesFlow)
        {
            // Rows stretch to the panel width. UseChildHeights lets wrapped messages be taller
            // than the 32 base height.
            issuesFlow.ChildWidth = 1150f;
            issuesFlow.ChildHeight = 32f;
            issuesFlow.UseChildHeights = true;
            issuesFlow.StretchChildWidth = true;
            issuesFlow.SpacingX = 0f;
            issuesFlow.SpacingY = 4f;
            issuesFlow.CenterContent = false;
        }

        issuesPanel.SetActive(false);
    }

    private void UpdateStatusRow(string bundleId, BundleInfo info)
    {
        // The checks run in priority order: invalid, then not loaded, then errors, then warnings.
        // For example, a valid, loaded bundle with 1 error and 2 warnings shows "Loaded with
        // errors".
        var status = !info.IsValid ? "Skipped (invalid)" :
            !info.IsLoaded ? "Not loaded" :
            info.Errors.Count > 0 ? "Loaded with errors" :
            info.Warnings.Count > 0 ? "Loaded with warnings" :
            "Loaded";

        if (EplRuntimeData.Services.BundleMaintenanceService.IsUninstalled(bundleId))
        {
            status += " (uninstalled)";
        }

        SetValue(statusValue, status);

        if (statusValue)
        {
            // An invalid bundle is shown in ErrorColor even when no errors are listed. A
            // not-loaded bundle with no issues keeps the default color.
            statusValue.color = !info.IsValid || info.Errors.Count > 0
                ? ErrorColor
                : info.Warnings.Count > 0 ? WarningColor : defaultValueColor;
        }
    }

    private void UpdateIssuesList(BundleInfo info)
    {
        if (!issuesPanel || !issuesFlow)
        {
            return;
        }

        // Old rows are cleared on every call so switching bundles does not pile up entries. Errors
        // are then listed before warnings.
        issuesFlow.ClearChildren();

        if (info.Errors.Count == 0 && info.Warnings.Count == 0)
        {
            issuesPanel.SetActive(false);
            return;
        }

        issuesPanel.SetActive(true);

        foreach (var error in info.Errors)
        {
            AddIssueRow($"[Error] {error}", ErrorColor);
        }

        foreach (var warning in info.Warnings)
        {
            AddIssueRow($"[Warning] {warning}", WarningColor);
        }
    }

    /// <summary>
    /// Reuses the label-row template without its value child, and restyles the text as small,
    /// wrapped, top-left text in the given color. It needs issuesFlow, which UpdateIssuesList
    /// checks before calling.
    /// </summary>
    private void AddIssueRow(string message, Color color)
    {
        if (!labelTemplate)
        {
            return;
        }

        Transform entry = issuesFlow.AddFromTemplate(labelTemplate.transform);

        Transform valueTransform = entry.Find("ValueText");
        if (valueTransform)
        {
            // Object.Destroy takes effect at the end of the frame, so the child is gone before the
            // row is drawn.
            Object.Destroy(valueTransform.gameObject);
        }

        TextMeshProUGUI label = entry.GetComponent<TextMeshProUGUI>();
        if (label)
        {
            label.text = message;
            label.color = color;
            label.fontSize = 14f;
            label.enableAutoSizing = false;
            label.enableWordWrapping = true;
            label.overflowMode = TextOverflowModes.Overflow;
            label.alignment = TextAlignmentOptions.TopLeft;
        }

        LayoutElement layout = entry.GetComponent<LayoutElement>();
        if (layout)
        {
            // -1 switches off these LayoutElement overrides, so the row's height comes from its
            // wrapped text.
            layout.minHeight = -1f;
            layout.preferredHeight = -1f;
            layout.flexibleHeight = -1f;
        }
    }

    /// <summary>
    /// Switches between two layouts. With no expansions, the "Card Expansions: 0" row shows and the
    /// dropdown and Cards rows are hidden. Otherwise the count row is hidden in favor of the
    /// dropdown and the Cards row. Visibility is toggled on each value text's parent.
    /// </summary>
    private void PopulateExpansionDropdown(BundleInfo info)
    {
        if (info.ExpansionTypes.Count == 0)
        {
            if (expansionDropdownRow)
            {
                expansionDropdownRow.SetActive(false);
            }

            if (expansionCountValue)
            {
                expansionCountValue.transform.parent.gameObject.SetActive(true);
            }

            SetValue(expansionCountValue, "0");

            if (cardCountValue)
            {
                cardCountValue.transform.parent.gameObject.SetActive(false);
            }

            return;
        }

        if (expansionCountValue)
        {
            expansionCountValue.transform.parent.gameObject.SetActive(false);
        }

        if (expansionDropdownRow)
        {
            expansionDropdownRow.SetActive(true);
        }

        if (cardCountValue)
        {
            cardCountValue.transform.parent.gameObject.SetActive(true);
        }

        if (!expansionDropdown)
        {
            return;
        }

        expansionDropdown.ClearOptions();

        CardExpansionLibrary expansionLibrary = EplRuntimeData.Assets.CardExpansionLibrary;
        // Options keep the order of ExpansionTypes so UpdateCardCount can index it directly. Each
        // option shows the library's name when it is non-blank, and the enum text otherwise.
        List<TMP_Dropdown.OptionData> options = info.ExpansionTypes
            .Select(e => {
                var displayName = e.ToString();
                if (expansionLibrary.CardExpansionData.TryGetValue(e, out EnhancedPrefabLoader.Core.Models.Runtime.ModCardExpansionData expansionData) && !string.IsNullOrWhiteSpace(expansionData.Name))
                {
                    displayName = expansionData.Name;
                }

                return new TMP_Dropdown.OptionData(displayName);
            })
            .ToList();

        expansionDropdown.AddOptions(options);
        // Resets to the first expansion and recounts directly instead of relying on a value-change
        // event.
        expansionDropdown.value = 0;
        UpdateCardCount();
    }

    /// <summary>
    /// Shows 0 when there is no dropdown, no expansions, an out-of-range index, or an expansion
    /// missing from the library. For example, index 1 over [A, B], where B holds 40 cards, shows
    /// "40".
    /// </summary>
    private void UpdateCardCount()
    {
        string bundleId = GetSelectedBundleId();
        if (bundleId == null || !EplRuntimeData.Assets.BundleRegistry.BundleInfo.TryGetValue(bundleId, out BundleInfo info))
        {
            return;
        }

        if (!expansionDropdown || info.ExpansionTypes.Count == 0)
        {
            SetValue(cardCountValue, "0");
            return;
        }

        var index = expansionDropdown.value;
        if (index < 0 || index >= info.ExpansionTypes.Count)
        {
            SetValue(cardCountValue, "0");
            return;
        }

        ECardExpansionType expansionType = info.ExpansionTypes[index];
        var cardCount = 0;
        if (EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out EnhancedPrefabLoader.Core.Models.Runtime.ModCardExpansionData modExpansion))
        {
            cardCount = modExpansion.Cards.Count;
        }

        SetValue(cardCountValue, cardCount.ToString());
    }

    /// <summary>
    /// Skips missing targets, so rows absent from the template are ignored.
    /// </summary>
    private static void SetValue(TextMeshProUGUI valueTmp, string value)
    {
        if (valueTmp)
        {
            valueTmp.text = value;
        }
    }
}
