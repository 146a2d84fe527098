/*
 * Reads the live ribbon through ComponentManager.Ribbon, narrowing from tabs to panels to buttons
 * by title. Each lookup builds on the previous one: GetButtonsOnRibbonPanel by titles calls
 * GetRibbonPanelsOnRibbonTab, which calls GetRibbonTabs. Every step returns an empty list instead
 * of null when nothing matches. Titles are compared ignoring case, and the first match wins.
 * Buttons are gathered by a recursive walk that descends into row panels directly and into other
 * containers through reflection on a fixed set of property names.
 */
using Autodesk.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using PushButtonData = Autodesk.Revit.UI.PushButtonData;

namespace FENLARIA;

/// <summary>
///     Ribbon检索工具
/// </summary>
public static class RibbonInspector
{
    /// <summary>
    ///     获得所有Ribbon的选项卡(Tab)
    /// </summary>
    public static IReadOnlyList<RibbonTab> GetRibbonTabs()
    {
        var ribbonControl = ComponentManager.Ribbon;
        // A missing ribbon or one with no tabs yields an empty array; null tab entries are dropped
        // below.
        if (ribbonControl is not { Tabs.Count: > 0 })
        {
            return Array.Empty<RibbonTab>();
        }

        var result = new List<RibbonTab>(ribbonControl.Tabs.Count);
        foreach (var ribbonTab in ribbonControl.Tabs)
        {
            if (ribbonTab != null)
            {
                result.Add(ribbonTab);
            }
        }

        return result;
    }

    /// <summary>
    ///     获得指定Ribbon选项卡上的所有面板(Panel)
    /// </summary>
    public static IReadOnlyList<RibbonPanel> GetRibbonPanelsOnRibbonTab(string ribbonTabTitle)
    {
        if (string.IsNullOrWhiteSpace(ribbonTabTitle))
        {
            return Array.Empty<RibbonPanel>();
        }

        var ribbonTabs = GetRibbonTabs();
        if (ribbonTabs.Count == 0)
        {
            return Array.Empty<RibbonPanel>();
        }

        // Only the first tab whose title matches ignoring case is used; later tabs sharing that
        // title are never searched.
        RibbonTab? targetTab = null;
        foreach (var ribbonTab in ribbonTabs)
        {
            if (ribbonTab != null &&
                string.Equals(ribbonTab.Title, ribbonTabTitle, StringComparison.InvariantCultureIgnoreCase))
            {
                targetTab = ribbonTab;
                break;
            }
        }

        // No matching tab, or a tab without panels, gives an empty list.
        if (targetTab?.Panels == null || targetTab.Panels.Count == 0)
        {
            return Array.Empty<RibbonPanel>();
        }

        var result = new List<RibbonPanel>(targetTab.Panels.Count);
        foreach (var panel in targetTab.Panels)
        {
            if (panel != null)
            {
                result.Add(panel);
            }
        }

        return result;
    }

    /// <summary>
    ///     获得指定Ribbon选项卡和面板上的所有按钮(Button)
    /// </summary>
    public static IReadOnlyList<RibbonButton> GetButtonsOnRibbonPanel(string ribbonTabTitle, string ribbonPanelTitle)
    {
        var ribbonPanels = GetRibbonPanelsOnRibbonTab(ribbonTabTitle);
        if (ribbonPanels.Count == 0)
        {
            return Array.Empty<RibbonButton>();
        }

        RibbonPanel? targetPanel = null;
        foreach (var ribbonPanel in ribbonPanels)
        {
            // Panel titles come from the panel's Source, and panels with blank titles are skipped.
            // A blank ribbonPanelTitle therefore never matches, and the result is empty.
            var title = ribbonPanel?.Source?.Title;
            if (!string.IsNullOrWhiteSpace(title) &&
                string.Equals(title, ribbonPanelTitle, StringComparison.InvariantCultureIgnoreCase))
            {
                targetPanel = ribbonPanel;
                break;
            }
        }

        // A null targetPanel is passed on and produces an empty list in the overload.
        return GetButtonsOnRibbonPanel(targetPanel);
    }

    /// <summary>
    ///     获得指定Ribbon面板上的所有按钮(Button)
    /// </summary>
    public static IReadOnlyList<RibbonButton> GetButtonsOnRibbonPanel(RibbonPanel? panel)
    {
        var items = panel?.Source?.Items;
        if (items == null || items.Count == 0)
        {
            return Array.Empty<RibbonButton>();
        }

        var result = new List<RibbonButton>();
        // Buttons are collected depth-first in ribbon order into one flat list.
        AddButtonsFromItems(items, result);
        return result;
    }

    /// <summary>
    ///     获得Ribbon按钮图标
    /// </summary>
    public static (ImageSource small, ImageSource large) GetButtonImage(PushButtonData? data)
    {
        if (data == null)
        {
            // A null input gives a pair of nulls despite the non-nullable tuple types, so callers
            // must check each image.
            return ((ImageSource?)null!, (ImageSource?)null!);
        }

        var small = data.Image;
        var large = data.LargeImage;

        return (small, large);
    }

    private static void AddButtonsFromItems(IList<RibbonItem> items, IList<RibbonButton> buttons)
    {
        if (items == null || items.Count == 0)
        {
            return;
        }

        foreach (var item in items)
        {
            // A RibbonButton is collected as a whole; its own child items are not searched.
            if (item is RibbonButton button)
            {
                buttons.Add(button);
                continue;
            }

            // Row panels with items are walked through their Items directly; everything else,
            // including empty row panels, goes through reflection.
            if (item is RibbonRowPanel { Items: { Count: > 0 } } rowPanel)
            {
                AddButtonsFromItems(rowPanel.Items, buttons);
                continue;
            }

            foreach (var children in EnumerateChildren(item))
            {
                if (children is { Count: > 0 })
                {
                    AddButtonsFromItems(children, buttons);
                }
            }
        }
    }

    private static IEnumerable<IList<RibbonItem>> EnumerateChildren(object? container)
    {
        if (container == null)
        {
            yield break;
        }

        // Only public, non-indexed instance properties with exactly these names are probed; a type
        // exposing its children under another name contributes nothing.
        var candidateNames = new[] { "Items", "SubItems", "Children", "ChildItems", "InnerItems" };
        var properties = container.GetType()
            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(p => candidateNames.Contains(p.Name, StringComparer.Ordinal))
            .Where(p => p.GetIndexParameters().Length == 0);

        foreach (var property in properties)
        {
            object? value = null;
            // A getter that throws is treated as having no value, so one failing property does not
            // stop the walk.
            try
            {
                value = property.GetValue(container);
            }
            catch
            {
            }

            if (value == null)
            {
                continue;
            }

            // A typed list is yielded as is. Any other enumerable is copied keeping only
            // RibbonItem entries, and is skipped if none remain.
            if (value is IList<RibbonItem> ribbonList)
            {
                yield return ribbonList;
                continue;
            }

            if (value is IEnumerable enumerable)
            {
                var list = new List<RibbonItem>();
                foreach (var entry in enumerable)
                {
                    if (entry is RibbonItem item)
                    {
                        list.Add(item);
                    }
                }

                if (list.Count > 0)
                {
                    yield return list;
                }
            }
        }
    }
}
