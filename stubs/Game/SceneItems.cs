// Stand-in for the game's scene (the game can't be had here): the game's item pricing at the scene's start,
// and the shop screens, item screens, shop walls, shelf compartment and price tag that the item, furniture
// and deco jobs find.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game;

internal sealed partial class GameStart
{
    private const string ShopScrollerPath = "ScreenGrp/AnimGrp/WebsiteContent_Grp/ScrollerGrp";

    private void BuildItemScenes()
    {
        // The game prices its items as the scene starts, once every manager is awake.
        var restockManager = GameObject.Find("Managers/RestockManager").GetComponent(GameType("RestockManager"));
        GameType("RestockManager").GetMethod("Init").Invoke(restockManager, null);

        // The restock and furniture shops: rows of panels, each with its image, one panel per base entry
        // (the restock shop's cards tab lists every base item); the board game shop, closed: a row.
        var canvas = GameObject.Find("Canvas").transform;
        var restockScreen = canvas.Find("RestockItemScreen_Grp").GetComponent(GameType("RestockItemScreen"));
        ShopRow(restockScreen, "m_RestockItemPanelUIList", "RestockItemPanelUI", "m_ItemImage", 4, BaseValues("EItemType").Length);
        var furnitureGroup = Child(canvas, "FurnitureShopUIScreen_Grp");
        var furnitureScreen = furnitureGroup.GetComponent(GameType("FurnitureShopUIScreen")) ?? furnitureGroup.AddComponent(GameType("FurnitureShopUIScreen"));
        ShopRow(furnitureScreen, "m_FurnitureShopPanelUIList", "FurnitureShopPanelUI", "m_Image", 3, BaseValues("EObjectType").Length);
        var boardGameScreen = Child(canvas, "RestockItemBoardGameScreen_Grp").AddComponent(GameType("RestockItemBoardGameScreen"));
        ShopRow(boardGameScreen, "m_RestockItemPanelUIList", "RestockItemPanelUI", "m_ItemImage", 4);
        Set(boardGameScreen, "m_RestockItemScreen", restockScreen);
        boardGameScreen.transform.Find("ScreenGrp").gameObject.SetActive(false);

        var decoPanel = Child(canvas, "ShopBuyDecoUIScreen_Grp/ShopDecoPanelUI").AddComponent(GameType("ShopDecoPanelUI"));
        Set(decoPanel, "m_Image", Child(decoPanel.transform, "Image").AddComponent<Image>());

        // Screens that show one item's image.
        foreach (var screen in new[] { "SetItemPriceScreen", "ItemPriceGraphScreen" })
            Set(Child(canvas, screen + "_Grp").AddComponent(GameType(screen)), "m_ItemImage", Child(canvas, screen + "_Grp/ItemImage").AddComponent<Image>());

        // The shop lot's walls, with and without the wall bar.
        var customization = GameObject.Find("Managers/ShopCustomizationManager");
        foreach (var wall in new[] { "m_ShopWall_WithBar", "m_ShopWall_WithBarB", "m_ShopWall_NoBar", "m_ShopWall_NoBarB" })
        {
            var wallObject = Child(customization.transform, wall[2..]);
            wallObject.SetActive(wall.Contains("WithBar"));
            Set(customization.GetComponent(GameType("ShopCustomizationManager")), wall, wallObject);
        }

        // A shelf compartment, and the item the spawner copies onto shelves.
        var shelfParent = GameObject.Find("Managers/ShelfManager/ShelfParentGrp").transform;
        Child(shelfParent, "Shelf/Compartment").AddComponent(GameType("ShelfCompartment"));
        var item = Child(GameObject.Find("Managers/ItemSpawnManager").transform, "ItemTemplate");
        var itemComponent = item.AddComponent(GameType("Item"));
        Set(itemComponent, "m_MeshFilter", item.AddComponent<MeshFilter>());
        Set(itemComponent, "m_Mesh", item.AddComponent<MeshRenderer>());
        Set(itemComponent, "m_Collider", item.AddComponent<BoxCollider>());
        Set(itemComponent, "m_InteractableScanItem", item.AddComponent(GameType("InteractableScanItem")));
        Set(itemComponent, "m_MeshFilterSecondary", Child(item.transform, "Secondary").AddComponent<MeshFilter>());
        Set(itemComponent, "m_MeshSecondary", Child(item.transform, "Secondary").AddComponent<MeshRenderer>());
        Set(itemComponent, "m_OutlineMeshFilter", Child(item.transform, "Outline").AddComponent<MeshFilter>());
        Set(GameObject.Find("Managers/ItemSpawnManager").GetComponent(GameType("ItemSpawnManager")), "m_ItemPrefab", itemComponent);

        // A price tag on the shelf: an 8x8 atlas of digits, symbols and the first item icons.
        var priceTag = Child(shelfParent, "Shelf/PriceTag");
        var atlasMap = Activator.CreateInstance(GameType("PriceTagAtlasMap"));
        Set(atlasMap, "digitIndex", Enumerable.Range(0, 10).ToArray());
        var cell = 10;
        foreach (var glyph in new[] { "periodIndex", "commaIndex", "minusIndex", "spaceIndex", "dollarIndex", "euroIndex", "yenIndex", "poundIndex", "centIndex", "pIndex", "rIndex", "mIndex", "sIndex", "eIndex", "nIndex", "barcodeIndex", "priceZeroIndex" })
            Set(atlasMap, glyph, cell++);
        var itemTypes = BaseValues("EItemType").Take(8).ToArray();
        Set(atlasMap, "itemTypeValues", itemTypes);
        Set(atlasMap, "itemCellIndices", itemTypes.Select((_, i) => cell + i).ToArray());
        Set(atlasMap, "objectTypeValues", Array.Empty<int>());
        Set(atlasMap, "objectCellIndices", Array.Empty<int>());
        Set(atlasMap, "cellAdvance", Enumerable.Repeat(1f, 64).ToArray());
        var tagMaterial = new Material(Shader.Find("Standard")) { name = "PriceTagAtlas" };
        tagMaterial.SetTexture("_MainTex", new Texture2D(1024, 1024) { name = "PriceTagAtlas" });
        tagMaterial.SetFloat("_AtlasGridSize", 8);
        var tagRenderer = priceTag.AddComponent<MeshRenderer>();
        tagRenderer.sharedMaterial = tagMaterial;
        var tagComponent = priceTag.AddComponent(GameType("UI_PriceTag"));
        Set(tagComponent, "m_AtlasMap", atlasMap);
        Set(tagComponent, "m_InstancedRenderer", tagRenderer);
    }

    /// <summary>
    /// A shop screen's rows of panels, one panel per base entry and at least one full row (the row the
    /// loader copies), listed on the screen as the game's serialized screen lists them.
    /// </summary>
    private void ShopRow(Component screen, string panelList, string panelType, string imageField, int panelsPerRow, int baseEntries = 0)
    {
        var scroller = Child(screen.transform, ShopScrollerPath).transform;
        var panels = (IList)screen.GetType().GetField(panelList).GetValue(screen);
        Transform row = null;
        for (var i = 0; i < Math.Max(baseEntries, panelsPerRow); i++)
        {
            if (i % panelsPerRow == 0)
            {
                row = new GameObject("HorizontalLayout", typeof(RectTransform)).transform;
                row.SetParent(scroller, false);
            }
            var panel = Child(row, $"{panelType}{i}");
            var panelComponent = panel.AddComponent(GameType(panelType));
            panel.AddComponent(GameType("ControllerButton"));
            Set(panelComponent, imageField, Child(panel.transform, "Image").AddComponent<Image>());
            panels.Add(panelComponent);
        }
    }
}
