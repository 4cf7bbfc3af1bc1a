// Stand-in for the game executable (it can't be had here): the game scene's settings screen, with the
// sub screens, tab buttons, rows and keybind confirm screen that the settings code finds by path, the
// shop screens whose buy buttons uninstalling blocks, the light manager's skybox and the text slots
// of the popup that shows toasts.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game;

internal sealed partial class GameStart
{
    /// <summary>
    /// SettingScreen under the Canvas (its ScreenGrp stays hidden until the screen is opened), the
    /// furniture and deco shop screens, the light manager's skybox and the text slots of the
    /// resource popup that shows toasts.
    /// </summary>
    private void BuildSettingScreen()
    {
        var screen = Child(GameObject.Find("Canvas").transform, "SettingScreen");
        var settingScreen = screen.AddComponent(GameType("SettingScreen"));
        var group = Child(screen.transform, "ScreenGrp");
        group.SetActive(false);

        var keybindButton = UiChild(group.transform, "KeybindSettingBtn");
        keybindButton.AddComponent<Button>();
        Label(keybindButton.transform, "AnimGrp/Text", "Keybind").AddComponent(GameType("I2.Loc.Localize"));
        var highlight = UiChild(keybindButton.transform, "AnimGrp/BGHighlight");

        var content = UiChild(group.transform, "Settings Content");
        content.AddComponent<VerticalLayoutGroup>();
        var currency = Label(content.transform, "CurrencyType (Custom)", "Currency");
        currency.AddComponent(GameType("I2.Loc.Localize"));
        var dropdown = UiChild(currency.transform, "Currency Dropdown").AddComponent<TMP_Dropdown>();
        dropdown.captionText = Label(currency.transform, "Currency Dropdown/Label", "").GetComponent<TextMeshProUGUI>();
        UiChild(content.transform, "Separator");
        var music = Label(content.transform, "Music (Custom)", "Music");
        music.AddComponent(GameType("I2.Loc.Localize"));
        UiChild(music.transform, "Music Slider");
        var resetButton = UiChild(content.transform, "ResetSettingsBtn");
        resetButton.AddComponent<Button>();
        Label(resetButton.transform, "Text", "Reset");

        var confirm = UiChild(group.transform, "KeybindChangesConfirmScreen");
        confirm.SetActive(false);
        Label(confirm.transform, "Message", "Keep these keybinds?");
        foreach (var (name, method) in new[] { ("Confirm", "OnPressConfirmKeybindChange"), ("Cancel", "OnPressCancelKeybindChange") })
        {
            var button = UiChild(confirm.transform, $"{name}BtnGrp/{name}Btn").AddComponent<Button>();
            button.onClick.AddPersistentListener(settingScreen, method);
            Label(button.transform.parent, "Text", name);
        }

        Set(settingScreen, "m_ScreenGrp", group);
        Set(settingScreen, "m_GameSettingScreen", content);
        Set(settingScreen, "m_DisplaySettingScreen", UiChild(group.transform, "Display Content"));
        Set(settingScreen, "m_LanguageScreen", UiChild(group.transform, "Language Content"));
        Set(settingScreen, "m_KeybindScreen", UiChild(group.transform, "Keybind Content"));
        Set(settingScreen, "m_KeybindChangesConfirmScreen", confirm);
        Set(settingScreen, "m_SubSettingBtnHighlight", new List<GameObject> { highlight });

        // The furniture and deco shop screens, whose buy buttons an uninstall blocks.
        Child(GameObject.Find("Canvas").transform, "FurnitureShopUIScreen_Grp").AddComponent(GameType("FurnitureShopUIScreen"));
        Child(GameObject.Find("Canvas").transform, "ShopBuyDecoUIScreen_Grp").AddComponent(GameType("ShopBuyDecoUIScreen"));

        // The day's sky, which the clock stops turning at the day's end (uninstalling waits for it).
        var lightManager = GameObject.Find("Managers/LightManager").GetComponent(GameType("LightManager"));
        Set(lightManager, "m_SkyboxBlender", Child(lightManager.transform, "SkyboxBlender").AddComponent(GameType("SkyboxBlender")));

        // The popup's text slots, which the settings' uninstall toasts show in.
        var popup = GameObject.Find("Managers/NotEnoughResourceTextPopup").GetComponent(GameType("NotEnoughResourceTextPopup"));
        for (var i = 0; i < 5; i++)
        {
            var slot = Label(popup.transform, $"ShowText{i}", "");
            slot.SetActive(false);
            Add(popup, "m_ShowTextGameObjectList", slot);
            Add(popup, "m_ShowTextList", slot.GetComponent<TextMeshProUGUI>());
        }
    }

    /// <summary>A UI object (with a RectTransform) at a path below a parent.</summary>
    private static GameObject UiChild(Transform parent, string path)
    {
        var slash = path.LastIndexOf('/');
        if (slash >= 0)
            parent = Child(parent, path[..slash]).transform;
        var existing = parent.Find(path[(slash + 1)..]);
        if (existing is not null)
            return existing.gameObject;
        var go = new GameObject(path[(slash + 1)..], typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    private static GameObject Label(Transform parent, string path, string text)
    {
        var go = UiChild(parent, path);
        go.AddComponent<TextMeshProUGUI>().text = text;
        return go;
    }
}
