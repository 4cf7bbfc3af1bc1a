// Stand-in for the game executable with the BepInEx loader (neither can be had here): the game's start.
// It builds the title scene's objects, runs CGameManager.LoadLobbySceneAsync frame by frame until the
// game scene is up, builds that scene's singletons as it loads, then loads the save slot. The game
// types are reached by reflection: this program must not bind to the unpatched game assembly.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Logger = BepInEx.Logging.Logger;
using Object = UnityEngine.Object;

namespace Game;

internal sealed partial class GameStart
{
    internal const string GameScene = "Start";
    internal const int Slot = 0;
    private const int MaxFrames = 3000;

    private static readonly ManualLogSource Log = Logger.CreateLogSource("Game");

    private readonly Assembly game;

    internal GameStart(Assembly game) => this.game = game;

    internal Assembly Assembly => game;

    internal Type GameType(string name) => game.GetType(name, true);

    /// <summary>Plays the start up to the game scene and the slot's load; false when the scene never came up.</summary>
    internal bool Run()
    {
        SceneManager.sceneLoaded += (scene, _) =>
        {
            if (scene.name == GameScene)
                BuildGameScene();
        };

        // Title scene: the objects that live on across scenes.
        var manager = new GameObject("CGameManager");
        var behaviour = (MonoBehaviour)manager.AddComponent(GameType("CGameManager"));
        var loadingScreen = new GameObject("LoadingScreen");
        loadingScreen.AddComponent(GameType("LoadingScreen"));
        var text = Child(loadingScreen.transform, "ScreenGrp/AnimGrp/Text");
        text.AddComponent<TextMeshProUGUI>().text = "Loading...";
        text.AddComponent(GameType("I2.Loc.Localize"));
        Object.DontDestroyOnLoad(manager);
        Object.DontDestroyOnLoad(loadingScreen);
        Log.LogInfo($"Title scene up; loading scene {GameScene}");

        // The game starts the (patched) coroutine on its manager, as the title screen's start button does.
        var routine = (IEnumerator)GameType("CGameManager").GetMethod("LoadLobbySceneAsync").Invoke(behaviour, [GameScene]);
        var done = false;
        behaviour.StartCoroutine(Track(routine, () => done = true));
        while (!done)
        {
            if (Time.frameCount >= MaxFrames)
            {
                Log.LogError($"Scene {GameScene} was not up after {MaxFrames} frames");
                return false;
            }
            EngineLoop.RunFrame();
        }
        Log.LogInfo($"Scene {SceneManager.GetActiveScene().name} up after {Time.frameCount} frames");

        if (File.Exists(Path.Combine(Application.persistentDataPath, $"save_{Slot}.json")))
            Call("CSaveLoad", "Load", Slot);
        return true;
    }

    internal void Call(string type, string method, params object[] args)
    {
        Log.LogInfo($"{type}.{method}({string.Join(", ", args)})");
        GameType(type).GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
    }

    private static IEnumerator Track(IEnumerator routine, Action done)
    {
        yield return routine;
        done();
    }

    /// <summary>
    /// Unity sets an object's serialized fields before any Awake, so the scene is built inactive and
    /// then woken; InventoryBase wakes first, because the others read its data as they wake.
    /// </summary>
    private void BuildGameScene()
    {
        var inventory = Inactive("InventoryBase");
        var inventoryBase = inventory.AddComponent(GameType("InventoryBase"));
        Set(inventoryBase, "m_StockItemData_SO", StockItemData());
        Set(inventoryBase, "m_ObjectData_SO", ObjectData());
        Set(inventoryBase, "m_MonsterData_SO", MonsterData());
        inventory.SetActive(true);

        var managers = Inactive("Managers");
        foreach (var name in new[] { "GameInstance", "InputManager", "SoundManager", "PhoneManager", "ItemSpawnManager", "UnlockRoomManager", "NotEnoughResourceTextPopup", "RestockManager", "PriceChangeManager", "LightManager", "CustomerManager", "ShopCustomizationManager" })
            Child(managers.transform, name).AddComponent(GameType(name));
        var shelfManager = Child(managers.transform, "ShelfManager").AddComponent(GameType("ShelfManager"));
        Set(shelfManager, "m_ShelfParentGrp", Child(managers.transform, "ShelfManager/ShelfParentGrp").transform);
        var player = Child(managers.transform, "Player").AddComponent(GameType("InteractionPlayerController"));
        Set(player, "m_WalkerCtrl", Child(managers.transform, "Player/WalkerCtrl"));
        Set(player, "m_Cam", Child(managers.transform, "Player/WalkerCtrl/Main Camera").AddComponent<Camera>());
        var lightManager = managers.transform.Find("LightManager").GetComponent(GameType("LightManager"));
        Set(lightManager, "m_ShoplightGrp", Child(managers.transform, "LightManager/ShoplightGrp"));
        var customization = managers.transform.Find("ShopCustomizationManager").GetComponent(GameType("ShopCustomizationManager"));
        foreach (var field in new[] { "m_WallMat", "m_WallMatB", "m_FloorMat", "m_FloorMatB", "m_CeilingMat", "m_CeilingMatB" })
            Set(customization, field, new Material(Shader.Find("Standard")) { name = field });
        managers.SetActive(true);

        var canvas = new GameObject("Canvas");
        Child(canvas.transform, "RestockItemScreen_Grp").AddComponent(GameType("RestockItemScreen"));
        Child(new GameObject("CanvasWorldspaceFixedFOV").transform, "CanvasGrp/UI_PhoneScreen_Grp").AddComponent(GameType("UI_PhoneScreen"));
        Log.LogInfo($"Scene {GameScene} built: InventoryBase, {managers.transform.childCount} managers, Canvas, phone screen");
        BuildSettingScreen();
        BuildTradeScenes();
        BuildItemScenes();
        BuildCardScenes();
        BuildPhoneShopScreen();
        BuildCardScreens();
        BuildMenuScreens();
        BuildIconScreens();
        BuildCardScreens2();
    }

    /// <summary>The game's item data: one entry per base item type, restock entries for the named ones.</summary>
    private object StockItemData()
    {
        var data = Activator.CreateInstance(GameType("StockItemData_ScriptableObject"));
        var itemTypeCount = (int)GameType("CPlayerData").GetField("BaseItemTypeCount").GetRawConstantValue();
        for (var i = 0; i < itemTypeCount; i++)
        {
            Add(data, "m_ItemDataList", New("ItemData", "name", $"Item{i}", "baseCost", 1f + i % 10, "marketPriceMinPercent", 1.5f, "marketPriceMaxPercent", 3f));
            Add(data, "m_ItemMeshDataList", New("ItemMeshData", "material", new Material(Shader.Find("Standard")) { name = $"Item{i}Mat" }));
        }
        foreach (var itemType in BaseValues("EItemType"))
        {
            Add(data, "m_RestockDataList", New("RestockData", "name", Enum.GetName(GameType("EItemType"), itemType), "index", itemType, "itemType", itemType, "licensePrice", 10f * itemType, "licenseShopLevelRequired", itemType));
            Add(data, "m_ShownItemType", Enum.ToObject(GameType("EItemType"), itemType));
            if (Enum.GetName(GameType("EItemType"), itemType).EndsWith("CardPack"))
                Add(data, "m_CardPackItemTypeList", Enum.ToObject(GameType("EItemType"), itemType));
        }
        return data;
    }

    /// <summary>The game's furniture, decorations and wall, floor and ceiling textures.</summary>
    private object ObjectData()
    {
        var data = Activator.CreateInstance(GameType("ShelfData_ScriptableObject"));
        foreach (var objectType in BaseValues("EObjectType"))
        {
            var name = Enum.GetName(GameType("EObjectType"), objectType);
            Add(data, "m_ObjectDataList", New("ObjectData", "name", name, "objectType", objectType));
            Add(data, "m_FurniturePurchaseDataList", New("FurniturePurchaseData", "name", name, "objectType", objectType, "price", 50f + 10 * objectType));
        }
        foreach (var decoObject in BaseValues("EDecoObject"))
        {
            var name = Enum.GetName(GameType("EDecoObject"), decoObject);
            Add(data, "m_DecoDataList", New("DecoData", "name", name));
            Add(data, "m_DecoPurchaseDataList", New("DecoPurchaseData", "name", name, "mainNameText", name, "price", 5f + decoObject));
            Add(data, decoObject == 0 ? "m_PosterDecoList" : "m_OtherDecoList", Enum.ToObject(GameType("EDecoObject"), decoObject));
        }
        foreach (var list in new[] { "m_WallDecoDataList", "m_FloorDecoDataList", "m_CeilingDecoDataList" })
            for (var i = 0; i < 2; i++)
                Add(data, list, New("ShopDecoData", "name", $"{list[2..^12]}{i}", "mainNameText", $"{list[2..^12]} {i}", "price", 20f, "color", Color.white));
        return data;
    }

    /// <summary>The game's monsters and its per-expansion card settings and images.</summary>
    private object MonsterData()
    {
        var data = Activator.CreateInstance(GameType("MonsterData_ScriptableObject"));
        for (var i = 1; i <= 3; i++)
            Add(data, "m_DataList", New("MonsterData", "Name", $"Monster{i}", "MonsterType", i, "Rarity", i - 1));
        foreach (var expansion in BaseValues("ECardExpansionType"))
        {
            Add(data, "m_CardUISettingList", New("CardUISetting", "expansionType", expansion));
            Add(data, "m_CardBackImageList", Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)));
            Add(data, "m_CardFoilMaskImageList", Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)));
        }
        return data;
    }

    /// <summary>The game's own members of a (patched) enum, without the mod values from 200000 up.</summary>
    private int[] BaseValues(string enumName) =>
        Enum.GetValues(GameType(enumName)).Cast<object>().Select(Convert.ToInt32).Where(v => v >= 0 && v < 200000).ToArray();

    private object New(string typeName, params object[] fieldsAndValues)
    {
        var value = Activator.CreateInstance(GameType(typeName));
        for (var i = 0; i < fieldsAndValues.Length; i += 2)
            Set(value, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
        return value;
    }

    private static void Set(object target, string field, object value)
    {
        var info = target.GetType().GetField(field);
        info.SetValue(target, info.FieldType.IsEnum ? Enum.ToObject(info.FieldType, value) : value);
    }

    /// <summary>Adds to the list itself, as the scene's serialized data is, not through woven calls.</summary>
    private static void Add(object target, string field, object item) => ((IList)target.GetType().GetField(field).GetValue(target)).Add(item);

    private static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>The object at a path below a parent, creating the missing ones.</summary>
    internal static GameObject Child(Transform parent, string path)
    {
        foreach (var name in path.Split('/'))
        {
            var child = parent.Find(name);
            if (child is null)
            {
                // Objects under a canvas are UI objects, placed by a RectTransform.
                child = new GameObject(name, parent.root.name.StartsWith("Canvas") ? [typeof(RectTransform)] : []).transform;
                child.SetParent(parent, false);
            }
            parent = child;
        }
        return parent.gameObject;
    }
}
