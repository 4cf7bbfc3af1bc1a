/*
 * Shows one custom shop's items on a restock-style screen with four tabbed pages. Awake rebinds
 * the inherited UI fields and button listeners from the prefab hierarchy. SwapTo then loads a
 * shop's page lists, artwork and address text and fills the item panels. Page tabs and sort
 * buttons both lead to EvaluateRestockItemPanelUI, which takes ordered item indices for the
 * current page from GetSortedItems and hands them to the panels in order.
 * InitializeControllerExtension builds a gamepad navigation grid from the same panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.API.UI;
using EnhancedPrefabLoader.Core.Models.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Shops;

internal class CustomShopScreen : RestockItemScreen, ICustomShopScreen
{
	private string displayName = string.Empty;
	private TextMeshProUGUI? pageUrl;
	private Image? pageLogo;
	private Image? pageHeader;
	private Image? pageBackground;

	private Color originalHeaderColor;
	private Color originalBackgroundColor;

	/// <summary>
	/// Address suffixes indexed by page. Their order matches pageItems and the tab indices 0 to 3
	/// that Awake wires.
	/// </summary>
	private readonly List<string> pageUrls =
	[
		"cards",
		"accessories",
		"figurines",
		"all"
	];

	/// <summary>
	/// Empty until SwapTo runs. EvaluateRestockItemPanelUI returns early while it is empty, so
	/// panels keep their earlier state.
	/// </summary>
	private List<List<RestockData>> pageItems = [];
	/// <summary>
	/// Shared index into pageItems, pageUrls and m_PageButtonHighlightList, so those three lists
	/// must keep the same page order.
	/// </summary>
	private int currentPageIndex;

	/// <summary>
	/// Each inherited field is looked up by hierarchy path before base.Awake runs. Every button
	/// gets a new ButtonClickedEvent, which drops any listeners the prefab carried before this
	/// screen's handler is added.
	/// </summary>
	public override void Awake()
	{
		m_ScreenGroup = this.transform.Find("ScreenGrp").gameObject;
		m_AnimGrp = m_ScreenGroup.transform.Find("AnimGrp") as RectTransform;
		m_VerticalLayoutGrp = m_AnimGrp.Find("WebsiteContent_Grp/ScrollerGrp");
		m_VerticalLayout = m_VerticalLayoutGrp.GetComponent<VerticalLayoutGroup>();
		m_SliderGrp = m_VerticalLayoutGrp.gameObject;
		m_ScrollEndComparer = m_AnimGrp.Find("ScrollEndComparer").gameObject;
		m_ScrollEndPos = m_AnimGrp.Find("ScrollEnd").gameObject;
		// The search runs among this screen's siblings. The null-conditional leaves the field null
		// when that sibling is absent.
		m_RestockItemAddToCartScreen = this.transform.parent.Find("RestockItemAddToCartScreen")
			?.GetComponent<RestockItemAddToCartScreen>();
		m_RestockItemCheckoutScreen = this.transform.parent.Find("RestockItemCheckoutScreen")
			?.GetComponent<RestockItemCheckoutScreen>();
		m_SortUIScreen = m_AnimGrp.Find("SortingUIScreen").GetComponent<UIScreenBase>();
		m_RestockItemPanelUIList = [];
		// Highlight order must match the page index each tab passes: 0 pack, 1 accessories, 2
		// figurines, 3 all.
		m_PageButtonHighlightList =
		[
			m_AnimGrp.Find("WebsiteTopBar/PackBtn/AnimGrp/BGBarGrp/BGBlack").gameObject,
			m_AnimGrp.Find("WebsiteTopBar/AccessoriesBtn/AnimGrp/BGBarGrp/BGBlack").gameObject,
			m_AnimGrp.Find("WebsiteTopBar/FigurineBtn/AnimGrp/BGBarGrp/BGBlack").gameObject,
			m_AnimGrp.Find("WebsiteTopBar/AllBtn/AnimGrp/BGBarGrp/BGBlack").gameObject
		];

		m_SortBtnList = m_SortUIScreen.transform.Find("Screen_Grp/AnimGrp/Mask/UIGroup").Cast<Transform>()
			.Select(t => t.GetComponent<ControllerButton>()).ToList();

		var topBar = m_AnimGrp.Find("WebsiteTopBar");

		m_TotalCostText = topBar.Find("TotalPriceBG/TotalPrice")?.GetComponent<TextMeshProUGUI>()!;
		m_CartNotification = topBar.Find("NotificationGrp").gameObject;
		m_TotalCartItemCountText = m_CartNotification.transform.Find("NotificationText")?
			.GetComponent<TextMeshProUGUI>();
		var checkoutButton = topBar.Find("CheckoutBtn/BtnRaycast").GetComponent<Button>();
		checkoutButton.onClick = new Button.ButtonClickedEvent();
		checkoutButton.onClick.AddListener(OnPressCheckoutButton);

		var packButton = topBar.Find("PackBtn/AnimGrp/BGBarGrp/BtnRaycast").GetComponent<Button>();
		packButton.onClick = new Button.ButtonClickedEvent();
		packButton.onClick.AddListener(() => OnScreenSelection(0));

		var accessoriesButton = topBar.Find("AccessoriesBtn/AnimGrp/BGBarGrp/BtnRaycast").GetComponent<Button>();
		accessoriesButton.onClick = new Button.ButtonClickedEvent();
		accessoriesButton.onClick.AddListener(() => OnScreenSelection(1));

		var figurineButton = topBar.Find("FigurineBtn/AnimGrp/BGBarGrp/BtnRaycast").GetComponent<Button>();
		figurineButton.onClick = new Button.ButtonClickedEvent();
		figurineButton.onClick.AddListener(() => OnScreenSelection(2));

		var allButton = topBar.Find("AllBtn/AnimGrp/BGBarGrp/BtnRaycast").GetComponent<Button>();
		allButton.onClick = new Button.ButtonClickedEvent();
		allButton.onClick.AddListener(() => OnScreenSelection(3));

		var closeButton = m_AnimGrp.Find("TopWebBar/AddressBar/CloseBtn").GetComponent<Button>();
		closeButton.onClick = new Button.ButtonClickedEvent();
		closeButton.onClick.AddListener(CloseScreen);

		var sortButton = topBar.Find("SortBtn/AnimGrp/BGBarGrp/BtnRaycast").GetComponent<Button>();
		sortButton.onClick = new Button.ButtonClickedEvent();
		sortButton.onClick.AddListener(OpenSortScreen);

		var closeSortButton = m_SortUIScreen.transform.Find("Screen_Grp/AnimGrp/CloseButton/ButtonArea")
			.GetComponent<Button>();
		closeSortButton.onClick = new Button.ButtonClickedEvent();
		closeSortButton.onClick.AddListener(CloseSortScreen);

		// Each sort button passes its child position, which OnPressSortButton casts to
		// ERestockSortingType. The children's order under UIGroup therefore decides which sort
		// each button picks.
		foreach (var (sortBtn, index) in m_SortUIScreen.transform.Find("Screen_Grp/AnimGrp/Mask/UIGroup").Cast<Transform>()
			         .Select((t, index) => (t.Find("AnimGrp/BGBarGrp/BtnRaycast").GetComponent<Button>(), index)))
		{
			sortBtn.onClick = new Button.ButtonClickedEvent();
			sortBtn.onClick.AddListener(() => OnPressSortButton(index));
		}

		// Only the first row under the scroller survives, and its children become the panel list.
		// The panel count therefore caps how many items any page can show.
		for (var i = 1; i < m_VerticalLayoutGrp.childCount; i++)
		{
			Destroy(m_VerticalLayoutGrp.GetChild(i).gameObject);
		}

		m_RestockItemPanelUIList.AddRange(m_VerticalLayoutGrp.GetChild(0).Cast<Transform>()
			.Select(t => t.GetComponent<RestockItemPanelUI>()));

		m_ScrollEndPosOffsetYAmount = 0f;
		m_MaximizePosY = -100f;
		m_ScrollSpeedMultiplier = 1f;
		m_GamepadJoystickSpeedMultiplier = 1f;
		m_MaxPosXClamp = 100000f;
		m_EvalSliderMaxOnOpen = true;
		m_ResetScrollPosOnOpen = true;
		m_CloseIfScreenOpened = true;

		base.Awake();
	}

	internal bool IsOpen => m_ScreenGroup.activeSelf;

	internal void SwapTo(CustomShopData shopData)
	{
		displayName = shopData.AppDisplayName;

		// Distinct drops repeated RestockData entries by the type's default equality, so an item
		// listed in two categories appears once on the All page.
		var allPageItems = shopData.TCG
			.Concat(shopData.Accessories)
			.Concat(shopData.Figurines)
			.Distinct()
			.ToList();

		pageItems =
		[
			shopData.TCG,
			shopData.Accessories,
			shopData.Figurines,
			allPageItems
		];

		// Every swap starts on the first tab. The sort type is stored on CPlayerData, not here, so
		// it carries over between shops.
		currentPageIndex = 0;
		UpdatePageButtonHighlights();

		var topBar = m_AnimGrp.Find("WebsiteTopBar");
		if (topBar != null)
		{
			// Logo
			pageLogo ??= topBar.Find("Logo")?.GetComponent<Image>();
			pageLogo?.SetSpriteAsync(shopData.SiteLogo);

			// Header
			if (!pageHeader)
			{
				// The original color is captured only the first time the Image is found. Later
				// swaps can then restore it when a shop supplies no header sprite.
				pageHeader = topBar.GetComponent<Image>();
				if (pageHeader)
					originalHeaderColor = pageHeader.color;
			}

			// With a sprite, a white tint leaves its colors unchanged. Without one, the color
			// first seen on the prefab comes back.
			pageHeader?.SetSpriteAsync(shopData.SiteHeader);
			if (pageHeader)
				pageHeader.color = shopData.SiteHeader != null ? Color.white : originalHeaderColor;
		}

		// Background
		if (!pageBackground)
		{
			// Same first-lookup capture as the header, so a shop without a background restores the
			// prefab's color.
			pageBackground = m_AnimGrp.Find("BG")?.GetComponent<Image>();
			if (pageBackground)
				originalBackgroundColor = pageBackground.color;
		}

		pageBackground?.SetSpriteAsync(shopData.SiteBackground);
		if (pageBackground)
			pageBackground.color = shopData.SiteBackground != null ? Color.white : originalBackgroundColor;

		// URLs
		pageUrl ??= m_AnimGrp.Find("TopWebBar/AddressBar/AddressBarWhite/Text")?.GetComponent<TextMeshProUGUI>();
		if (pageUrl != null)
			pageUrl.text = $"www.{displayName.ToLower().Replace(" ", "-")}.com/shop/{pageUrls[0]}";

		// The argument is ignored by the override; panels follow currentPageIndex. Zeroing both
		// positions returns the list to its start.
		EvaluateRestockItemPanelUI(0);
		m_PosX = 0.0f;
		m_LerpPosX = 0.0f;
	}

	/// <summary>
	/// Fills panels in order with the sorted indices and hides the rest. With 10 panels and 7
	/// items, panels 0 to 6 are shown, 7 to 9 are hidden, and m_ScrollEndPosParent ends on panel 6.
	/// With no items, that field keeps its previous value.
	/// </summary>
	public override void EvaluateRestockItemPanelUI(int a)
	{
		if (pageItems.Count == 0) return;

		var items = GetSortedItems();
		for (var i = 0; i < m_RestockItemPanelUIList.Count; i++)
		{
			if (i < items.Count)
			{
				m_RestockItemPanelUIList[i].Init(this, items[i]);
				m_RestockItemPanelUIList[i].SetActive(true);
				m_ScrollEndPosParent = m_RestockItemPanelUIList[i].gameObject;
			}
			else
			{
				m_RestockItemPanelUIList[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Rebuilds both navigation lists in step, one X-change method per row: the address bar, then
	/// the top-bar buttons, then the panels in rows of four. For example, 10 panels give rows of 4,
	/// 4 and 2.
	/// </summary>
	internal void InitializeControllerExtension()
	{
		var controllerScreenUiExtension = GetComponent<ControllerScreenUIExtension>();
		if (controllerScreenUiExtension == null)
		{
			ModLogger.Warning(
				"Unable to find the Controller script on custom shop. Likely broken due to a base game update.");
			return;
		}

		controllerScreenUiExtension.m_ControllerBtnColumnList.Clear();
		controllerScreenUiExtension.m_CtrlBtnXChangeMethodList.Clear();

		const ECtrlBtnXChangeMethod moveBtnHorizontal = ECtrlBtnXChangeMethod.MoveBtnHorizontal;

		controllerScreenUiExtension.m_ControllerBtnColumnList.Add(new ControllerBtnList
		{
			rowList = new List<ControllerButton>
			{
				m_AnimGrp.Find("TopWebBar")?.GetComponent<ControllerButton>()
			}
		});
		controllerScreenUiExtension.m_CtrlBtnXChangeMethodList.Add(moveBtnHorizontal);

		controllerScreenUiExtension.m_ControllerBtnColumnList.Add(new ControllerBtnList
		{
			rowList = new List<ControllerButton>
			{
				m_AnimGrp.Find("WebsiteTopBar/SortBtn")?.GetComponent<ControllerButton>(),
				m_AnimGrp.Find("WebsiteTopBar/PackBtn")?.GetComponent<ControllerButton>(),
				m_AnimGrp.Find("WebsiteTopBar/AccessoriesBtn")?.GetComponent<ControllerButton>(),
				m_AnimGrp.Find("WebsiteTopBar/FigurineBtn")?.GetComponent<ControllerButton>(),
				m_AnimGrp.Find("WebsiteTopBar/AllBtn")?.GetComponent<ControllerButton>(),
				m_AnimGrp.Find("WebsiteTopBar/CheckoutBtn")?.GetComponent<ControllerButton>()
			}
		});
		controllerScreenUiExtension.m_CtrlBtnXChangeMethodList.Add(moveBtnHorizontal);

		for (var i = 0; i < m_RestockItemPanelUIList.Count; i += 4)
		{
			var controllerBtnList = new ControllerBtnList
			{
				rowList = new List<ControllerButton>()
			};

			// Clamps the last row to the panels that remain.
			var itemCount = Mathf.Min(4, m_RestockItemPanelUIList.Count - i);
			for (var panelIndex = i; panelIndex < itemCount + i; panelIndex++)
			{
				controllerBtnList.rowList.Add(m_RestockItemPanelUIList[panelIndex].GetComponent<ControllerButton>());
			}

			controllerScreenUiExtension.m_ControllerBtnColumnList.Add(controllerBtnList);
			controllerScreenUiExtension.m_CtrlBtnXChangeMethodList.Add(moveBtnHorizontal);
		}
	}

	/// <summary>
	/// Clicking the tab already shown does nothing. Otherwise the highlight, address, panels and
	/// scroller are refreshed and the scroll position resets.
	/// </summary>
	private void OnScreenSelection(int pageIndex)
	{
		if (pageIndex == currentPageIndex) return;

		currentPageIndex = pageIndex;
		UpdatePageButtonHighlights();

		if (pageUrl != null)
			pageUrl.text = $"www.{displayName.ToLower().Replace(" ", "-")}.com/shop/{pageUrls[pageIndex]}";

		EvaluateRestockItemPanelUI(pageIndex);
		StartCoroutine(EvaluateActiveRestockUIScroller());
		m_PosX = 0.0f;
		m_LerpPosX = 0.0f;
	}

	private void UpdatePageButtonHighlights()
	{
		for (var i = 0; i < m_PageButtonHighlightList.Count; i++)
		{
			m_PageButtonHighlightList[i].SetActive(i == currentPageIndex);
		}
	}

	/// <summary>
	/// The chosen sort is written to CPlayerData, so it applies to every page and later shops. The
	/// index passed to EvaluateRestockItemPanelUI has no effect there.
	/// </summary>
	private void OnPressSortButton(int index)
	{
		CPlayerData.m_RestockSortingType = (ERestockSortingType)index;
		EvaluateRestockItemPanelUI(index);
		StartCoroutine(EvaluateActiveRestockUIScroller());
		m_PosX = 0.0f;
		m_LerpPosX = 0.0f;
		CloseSortScreen();
	}

	/// <summary>
	/// Mod entries are numbered after the base game's restock list, so each entry's index is its
	/// position plus that list's count. For example, with 100 base entries the fourth mod entry
	/// gets index 103. Only entries whose RestockData is on the current page are kept. Ties sort by
	/// name, and any unmatched sort type falls back to license level low to high.
	/// </summary>
	private List<int> GetSortedItems()
	{
		var baseItemsCount = CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_RestockDataList.Count;
		var currentPageItems = pageItems[currentPageIndex];

		var currentItems = EplRuntimeData.Assets.ItemLibrary.RestockEntries
			.Select((entry, index) => (entry, index: index + baseItemsCount))
			.Where(x => currentPageItems.Contains(x.entry.RestockData));

		return CPlayerData.m_RestockSortingType switch
		{
			ERestockSortingType.LicenseLevelHighToLow =>
				currentItems.OrderByDescending(x => x.entry.RestockData.licenseShopLevelRequired)
					.ThenBy(x => x.entry.RestockData.name)
					.Select(x => x.index)
					.ToList(),
			ERestockSortingType.LicenseLevelLowToHigh =>
				currentItems.OrderBy(x => x.entry.RestockData.licenseShopLevelRequired).ThenBy(x => x.entry.RestockData.name)
					.Select(x => x.index)
					.ToList(),
			ERestockSortingType.CostHighToLow =>
				currentItems.OrderByDescending(x => GetItemCost(x.entry, x.index)).ThenBy(x => x.entry.RestockData.name)
					.Select(x => x.index)
					.ToList(),
			ERestockSortingType.CostLowToHigh =>
				currentItems.OrderBy(x => GetItemCost(x.entry, x.index)).ThenBy(x => x.entry.RestockData.name)
					.Select(x => x.index)
					.ToList(),
			_ => currentItems.OrderBy(x => x.entry.RestockData.licenseShopLevelRequired).ThenBy(x => x.entry.RestockData.name)
				.Select(x => x.index)
				.ToList()
		};
	}

	/// <summary>
	/// For an unlocked item, the cost is the unit cost times the item count of a full box. For a
	/// locked item it is the license price, so locked items sort by what unlocking them costs.
	/// </summary>
	private float GetItemCost(ModRestockData entry, int index) => CPlayerData.GetIsItemLicenseUnlocked(index)
		? CPlayerData.GetItemCost(entry.RestockData.itemType) *
		  RestockManager.GetMaxItemCountInBox(entry.RestockData.itemType, entry.RestockData.isBigBox)
		: entry.RestockData.licensePrice;
}
