/*
 * Shows a nested button menu in a flow layout and rebuilds the controller navigation grid whenever
 * the shown level changes. Setup must be called first to supply the layout and the button
 * template. Entering a submenu pushes the current list onto menuHistory, and a trailing Previous
 * button pops it, so the stack holds the path back to the top. OnOpen empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Components;

public class NestedMenu : MonoBehaviour
{
    /// <summary>
    /// An entry with a SubMenu opens that submenu and its OnClick is ignored. Otherwise OnClick
    /// runs, and a null OnClick gives a button that does nothing.
    /// </summary>
    public class MenuEntry
    {
        public string Label = string.Empty;
        public UnityAction? OnClick;
        public List<MenuEntry>? SubMenu;
    }

    private FlowLayoutGroup flowLayoutGroup = null!;
    private Transform buttonTemplate = null!;
    private readonly Stack<List<MenuEntry>> menuHistory = new();

    public void OnOpen(List<MenuEntry> menuEntries, ControllerScreenUIExtension controllerExtension, bool saveLastEntry = false)
    {
        menuHistory.Clear();
        RefreshMenuEntries(menuEntries, controllerExtension, saveLastEntry);
    }

    private void RefreshMenuEntries(List<MenuEntry> menuEntries, ControllerScreenUIExtension controllerExtension, bool saveLastEntry)
    {
        flowLayoutGroup.ClearChildren();
        foreach (var menuEntry in menuEntries)
        {
            if (menuEntry.SubMenu != null)
            {
                AddNewMenuButton(menuEntry.Label ?? "", () =>
                {
                    // The lambda captures the list this button belongs to, so Previous returns to
                    // it.
                    menuHistory.Push(menuEntries);
                    RefreshMenuEntries(menuEntry.SubMenu, controllerExtension, saveLastEntry);
                });
            }
            else
            {
                AddNewMenuButton(menuEntry.Label ?? "", menuEntry.OnClick);
            }
        }

        if (menuHistory.Count > 0)
        {
            AddNewMenuButton("Previous", () => RefreshMenuEntries(menuHistory.Pop(), controllerExtension, saveLastEntry));
        }

        UpdateControllerNav(controllerExtension, saveLastEntry);
        controllerExtension.OnOpenScreen();
    }

    private void AddNewMenuButton(string label, UnityAction? onClick)
    {
        var button = flowLayoutGroup.AddFromTemplate(buttonTemplate);
        // The label is set as a localization term rather than shown as plain text.
        button.GetComponentInChildren<Localize>(true)?.SetTerm(label);
        var buttonComponent = button.GetComponentInChildren<Button>(true);
        if (buttonComponent != null)
        {
            // A fresh event drops any listeners copied from the template.
            buttonComponent.onClick = new Button.ButtonClickedEvent();
            if (onClick != null)
            {
                buttonComponent.onClick.AddListener(onClick);
            }
            buttonComponent.navigation = Navigation.defaultNavigation;
        }
    }

    private void UpdateControllerNav(ControllerScreenUIExtension controllerExtension, bool saveLastEntry)
    {
        var buttonsPerRow = flowLayoutGroup.ItemsPerRow;
        // Rows are the button count divided by buttons per row, rounded up, with at least 6 when
        // saveLastEntry is set. For example, 7 buttons at 3 per row give 3 rows, or 6 with
        // saveLastEntry.
        var totalRows = Mathf.Max(Mathf.CeilToInt((float)flowLayoutGroup.Children.Count / buttonsPerRow), saveLastEntry ? 6 : 0);
        var controllerButtons = flowLayoutGroup.Children.Select(c => c.GetComponent<ControllerButton>()).ToList();
        var rowLists = Enumerable.Range(0, totalRows).Select(i =>
        {
            var rowList = new ControllerBtnList { rowList = new List<ControllerButton>() };
            var start = i * buttonsPerRow;
            rowList.rowList.AddRange(controllerButtons.Skip(start).Take(buttonsPerRow));

            // With saveLastEntry, each row also gets the last button of the same row in the
            // extension's existing grid. Rows past the end of the old grid get nothing extra.
            if (saveLastEntry && i < controllerExtension.m_ControllerBtnColumnList.Count)
            {
                var lastGroup = controllerExtension.m_ControllerBtnColumnList[Math.Clamp(i, 0, 5)];
                if (lastGroup.rowList.Count > 0)
                {
                    rowList.rowList.Add(lastGroup.rowList[lastGroup.rowList.Count - 1]);
                }
            }

            return rowList;
        }).ToList();

        // The ToList above has already read the old rows, so clearing the list here cannot change
        // them.
        controllerExtension.m_ControllerBtnColumnList.Clear();
        controllerExtension.m_ControllerBtnColumnList.AddRange(rowLists);

        controllerExtension.m_CtrlBtnXChangeMethodList.Clear();
        controllerExtension.m_CtrlBtnXChangeMethodList.Add(ECtrlBtnXChangeMethod.EnforceTotalAmount);

        if (controllerButtons.Count > 0)
        {
            controllerExtension.m_StartControllerButton = controllerButtons[0];
        }
    }

    public NestedMenu Setup(FlowLayoutGroup flowLayoutGroup, Transform buttonTemplate)
    {
        this.flowLayoutGroup = flowLayoutGroup;
        this.buttonTemplate = buttonTemplate;
        return this;
    }
}
