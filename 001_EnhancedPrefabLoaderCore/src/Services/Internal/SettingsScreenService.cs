using EnhancedPrefabLoader.Core.Services;
using EnhancedPrefabLoader.Core.Settings;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Services.Internal;

/// <summary>
/// Builds and runs the in-game settings screen tab for Enhanced Prefab Loader.
/// </summary>
internal class SettingsScreenService
{
    private GameObject modSettingScreen;
    private GameObject labelTemplate;
    private GameObject dropdownTemplate;
    private GameObject resetButton;
    private GameObject uninstallButton;

    private BundleInfoPanel infoPanel;
    private SettingsDialog dialog;

    internal bool IsLoaded { get; set; }

    /// <summary>
    /// Builds the settings tab for the supplied <paramref name="settingsScreen"/> and switches the action buttons to
    /// match the menu context. The tab is built once and reused for subsequent openings.
    /// </summary>
    /// <param name="settingsScreen">The settings screen to attach the mod tab to.</param>
    /// <param name="isTitleScreen">
    /// Whether the settings screen is being shown from the title menu. Action buttons are hidden there.
    /// </param>
    internal void Initialize(SettingScreen settingsScreen, bool isTitleScreen)
    {
        // The Unity null check fails once the cloned screen has been destroyed, so the tab is
        // rebuilt then. Otherwise the existing tab is reused and only the button visibility is
        // reapplied.
        if (IsLoaded && modSettingScreen)
        {
            SetTitleMode(isTitleScreen);
            return;
        }

        // The tab button must be created first. It appends its highlight to the highlight list,
        // and OnPressModSettings treats the last entry of that list as the mod tab.
        CreateTabButton(settingsScreen);
        CreateContentScreen(settingsScreen);

        IsLoaded = true;

        SetTitleMode(isTitleScreen);
    }

    /// <summary>
    /// Hides the mod tab's content screen. Called by the host when another settings tab is opened.
    /// </summary>
    internal void HideModScreen()
    {
        if (modSettingScreen)
            modSettingScreen.SetActive(false);

        dialog?.Hide();
    }

    #region Setup UI

    /// <summary>
    /// Clones the keybind settings tab button to provide an entry point into the mod's settings screen.
    /// </summary>
    /// <param name="settingsScreen">The settings screen to attach to.</param>
    private void CreateTabButton(SettingScreen settingsScreen)
    {
        var keyBtnSettings = settingsScreen.m_ScreenGrp.transform.Find("KeybindSettingBtn").gameObject;
        var newSettingsBtn = Object.Instantiate(keyBtnSettings, keyBtnSettings.transform.parent);

        // This highlight must stay the last entry in the list. OnPressModSettings activates the
        // entry at Count - 1 as the mod tab.
        settingsScreen.m_SubSettingBtnHighlight.Add(newSettingsBtn.transform.Find("AnimGrp/BGHighlight").gameObject);

        var rectTransform = newSettingsBtn.transform as RectTransform;

        rectTransform.localPosition = new Vector3(-588, 73, 0);
        rectTransform.SetSiblingIndex(keyBtnSettings.transform.GetSiblingIndex() + 1);

        var locText = newSettingsBtn.GetComponentInChildren<Localize>(true);
        // The Localize term is set rather than the text, because the cloned Localize component
        // would overwrite direct text with its own term.
        locText.Term = "EPL";

        var button = newSettingsBtn.GetComponentInChildren<Button>();

        if (button)
        {
            // A new event drops the listeners copied from the keybind button, including persistent
            // ones that RemoveAllListeners would keep, so pressing this opens only the mod tab.
            button.onClick = new();
            button.onClick.AddListener(() => OnPressModSettings(settingsScreen));
        }
    }

    /// <summary>
    /// Clones the base game's settings content screen to provide a content area for the mod's settings, then
    /// repopulates it with the bundle info panel, both action buttons and the settings dialog.
    /// </summary>
    /// <param name="settingsScreen">The settings screen to attach to.</param>
    private void CreateContentScreen(SettingScreen settingsScreen)
    {
        var baseScreen = settingsScreen.m_ScreenGrp.transform.Find("Settings Content").gameObject;

        modSettingScreen = Object.Instantiate(baseScreen, settingsScreen.m_ScreenGrp.transform);
        modSettingScreen.transform.SetSiblingIndex(baseScreen.transform.GetSiblingIndex() + 1);
        // The clone stays hidden until the mod tab button is pressed.
        modSettingScreen.SetActive(false);

        var vlg = modSettingScreen.GetComponent<VerticalLayoutGroup>();

        if (vlg)
            vlg.spacing = 8;

        var currencyOption = modSettingScreen.transform.Find("CurrencyType (Custom)");

        currencyOption.GetComponent<Localize>().Term = "Bundle";

        var separator = modSettingScreen.transform.Find("Separator");

        // Clone the music row as a label template; its slider is swapped out for a text value.
        var musicOption = modSettingScreen.transform.Find("Music (Custom)");

        if (musicOption)
        {
            // Both templates are cloned before the screen's children are destroyed below. They
            // have no parent and stay inactive, so they never show.
            labelTemplate = Object.Instantiate(musicOption.gameObject);
            labelTemplate.SetActive(false);

            var locText = labelTemplate.GetComponent<Localize>();

            // The Localize component is removed so the template's label text is not replaced by
            // the music term; at once, as rows are cloned from the template this frame.
            if (locText)
                Object.DestroyImmediate(locText);

            var slider = labelTemplate.transform.Find("Music Slider");

            // Swap the slider for a text field so the row can show a value rather than a control.
            if (slider)
            {
                var sourceText = labelTemplate.GetComponent<TextMeshProUGUI>();
                var valueGo = new GameObject("ValueText");
                valueGo.transform.SetParent(labelTemplate.transform, false);

                var valueText = valueGo.AddComponent<TextMeshProUGUI>();

                valueText.font = sourceText.font;
                valueText.fontSize = sourceText.fontSize;
                valueText.color = sourceText.color;
                valueText.alignment = TextAlignmentOptions.Left;
                valueText.enableWordWrapping = false;
                valueText.overflowMode = TextOverflowModes.Ellipsis;

                var valueRect = valueGo.GetComponent<RectTransform>();

                valueRect.anchorMin = new Vector2(0.25f, 0f);
                valueRect.anchorMax = new Vector2(1f, 1f);
                valueRect.offsetMin = Vector2.zero;
                valueRect.offsetMax = Vector2.zero;

                // DestroyImmediate is used because Destroy waits until the end of the frame. Any
                // row cloned from the template this frame would still carry the slider.
                Object.DestroyImmediate(slider.gameObject);
            }
        }

        if (currencyOption)
        {
            dropdownTemplate = Object.Instantiate(currencyOption.gameObject);
            dropdownTemplate.SetActive(false);
        }

        // The currency row and separator are detached so the destroy loop spares them. They are
        // then reattached, with the separator first so it comes before the currency row.
        currencyOption?.SetParent(null);
        separator?.SetParent(null);

        // Destroy is deferred, so removing children while iterating the transform does not disturb
        // the loop.
        foreach (Transform child in modSettingScreen.transform)
            Object.Destroy(child.gameObject);

        separator?.SetParent(modSettingScreen.transform);
        currencyOption?.SetParent(modSettingScreen.transform);

        infoPanel = new BundleInfoPanel();
        infoPanel.Build(modSettingScreen.transform, currencyOption, labelTemplate, dropdownTemplate);

        // Instantiate with a parent appends at the end, so the action buttons come after the rows
        // added so far.
        CreateActionButtons(settingsScreen);

        dialog = new SettingsDialog();
        dialog.Build(settingsScreen);
    }

    /// <summary>
    /// Clones the base game's content button into the two action buttons and wires up their behaviour.
    /// </summary>
    /// <param name="settingsScreen">The settings screen the source button lives on.</param>
    private void CreateActionButtons(SettingScreen settingsScreen)
    {
        if (!modSettingScreen)
            return;

        // The source is taken from the base game content screen, not from the mod's clone, whose
        // children are being destroyed.
        var sourceButton = settingsScreen.m_ScreenGrp.transform
            .Find("Settings Content")?.GetComponentInChildren<Button>(true);

        if (!sourceButton)
        {
            ModLogger.Warning("Could not find a button to clone for mod settings screen");
            return;
        }

        resetButton = CreateActionButton(
            sourceButton.gameObject,
            "ResetPricesBtn",
            "Force Price Reset",
            OnPressResetPrices
        );

        uninstallButton = CreateActionButton(
            sourceButton.gameObject,
            "UninstallBtn",
            "Uninstall",
            OnPressUninstall
        );
    }

    /// <summary>
    /// Creates one action button by cloning the base game's content button and stripping every component other
    /// than its button, graphic and layout pieces.
    /// </summary>
    /// <param name="sourceButton">The base game button to clone.</param>
    /// <param name="name">The name to give the new button.</param>
    /// <param name="label">The button's label text.</param>
    /// <param name="onPress">The callback to invoke when the button is pressed.</param>
    /// <returns>The created button GameObject.</returns>
    private GameObject CreateActionButton(GameObject sourceButton, string name, string label, UnityEngine.Events.UnityAction onPress)
    {
        var buttonGo = Object.Instantiate(sourceButton, modSettingScreen.transform);

        buttonGo.name = name;

        // Keep only the button, graphic and layout components; everything else is removed.
        foreach (var component in buttonGo.GetComponentsInChildren<MonoBehaviour>(true))
        {
            // Image and TMP text count as Graphic and are kept. Other game scripts are removed so
            // they cannot react to the press.
            if (component is Button or Graphic or LayoutElement)
                continue;

            Object.Destroy(component);
        }

        var text = buttonGo.GetComponentInChildren<TextMeshProUGUI>(true);

        if (text)
            text.text = label;

        var button = buttonGo.GetComponent<Button>();

        if (button)
        {
            // The source button may be non-interactable, so the clone is forced on.
            button.interactable = true;
            button.onClick = new();
            button.onClick.AddListener(onPress);
        }

        buttonGo.SetActive(true);

        return buttonGo;
    }

    #endregion

    #region UI Methods

    /// <summary>
    /// Shows or hides the action buttons according to whether the settings screen was opened from the title menu.
    /// </summary>
    /// <param name="isTitleScreen">Whether the screen is being shown from the title menu.</param>
    private void SetTitleMode(bool isTitleScreen)
    {
        // The buttons are null when no source button was found, so each one is checked.
        if (resetButton)
            resetButton.SetActive(!isTitleScreen);

        if (uninstallButton)
            uninstallButton.SetActive(!isTitleScreen);
    }

    /// <summary>
    /// Callback to toggle settings UI when pressing settings button.
    /// </summary>
    /// <param name="settingsScreen">The settings screen invoking the callback.</param>
    private void OnPressModSettings(SettingScreen settingsScreen)
    {
        SoundManager.GenericConfirm(1f, 1f);

        settingsScreen.m_GameSettingScreen.SetActive(false);
        settingsScreen.m_DisplaySettingScreen.SetActive(false);
        settingsScreen.m_LanguageScreen.SetActive(false);
        settingsScreen.m_KeybindScreen.SetActive(false);

        if (modSettingScreen)
            modSettingScreen.SetActive(true);

        infoPanel?.RefreshDropdownOptions();
        infoPanel?.UpdateBundleInfo();

        // The mod tab's highlight was appended last in CreateTabButton.
        int activeIndex = settingsScreen.m_SubSettingBtnHighlight.Count - 1;

        for (int i = 0; i < settingsScreen.m_SubSettingBtnHighlight.Count; i++)
        {
            var highlightObject = settingsScreen.m_SubSettingBtnHighlight[i];
            highlightObject.SetActive(i == activeIndex);
        }
    }

    /// <summary>
    /// Resets the selected bundle's prices and reports whether any price data was found.
    /// </summary>
    private void OnPressResetPrices()
    {
        var bundleId = infoPanel?.GetSelectedBundleId();
        // Nothing is selected, or the panel was never built. Return before the confirm sound
        // plays.
        if (bundleId == null) return;

        SoundManager.GenericConfirm(1f, 1f);

        bool hadData = EplRuntimeData.Services.BundleMaintenanceService.ResetPrices(bundleId);

        dialog?.ShowInfo(hadData
            ? "Prices have been reset. New prices will be generated for this bundle's content."
            : "No price data was found to reset for this bundle.");
    }

    /// <summary>
    /// Asks for confirmation before uninstalling the selected bundle, showing its name and the scope of the change.
    /// </summary>
    private void OnPressUninstall()
    {
        var bundleId = infoPanel?.GetSelectedBundleId();
        if (bundleId == null) return;

        SoundManager.GenericConfirm(1f, 1f);

        // If the bundle is not in the registry, the raw id is shown instead of its name.
        string bundleName = bundleId;
        if (EplRuntimeData.Assets.BundleRegistry.BundleInfo.TryGetValue(bundleId, out var info))
            bundleName = info.Name;

        string message =
            $"Uninstall '{bundleName}'?\n\n" +
            "All of its cards, items, furniture and deco will be removed from this save and 50% of their value refunded.";

        // A repeat uninstall is allowed and sweeps the current save again.
        if (EplRuntimeData.Services.BundleMaintenanceService.IsUninstalled(bundleId))
            message += "\n\nThis bundle was already uninstalled this session; confirming will sweep the current save again.";

        // The id is captured now, so changing the dropdown while the dialog is open does not
        // change which bundle is removed.
        dialog?.ShowConfirm(message, () => RunUninstall(bundleId));
    }

    /// <summary>
    /// Runs the uninstall for the chosen bundle and reports the outcome in the settings dialog.
    /// </summary>
    /// <param name="bundleId">The bundle to remove.</param>
    private void RunUninstall(string bundleId)
    {
        var result = EplRuntimeData.Services.BundleMaintenanceService.UninstallBundle(bundleId);

        if (!result.IsSuccess)
        {
            string error = string.IsNullOrWhiteSpace(result.ErrorMessage)
                ? "See the log for details."
                : result.ErrorMessage;

            dialog?.ShowInfo($"Uninstall failed.\n\n{error}");
            return;
        }

        string summary =
            $"Uninstall complete - removed {result.AssetsRemoved} assets and refunded ${result.TotalValue / 2f:F2}." +
            "\n\nSave and reload before continuing to play. Remove the bundle's folder before the next launch to finish uninstalling.";

        dialog?.ShowInfo(summary);

        // The dropdown and bundle info are refreshed so they reflect the uninstalled bundle.
        infoPanel?.RefreshDropdownOptions();
        infoPanel?.UpdateBundleInfo();
    }

    #endregion
}
