/*
 * Keeps a tree item's own selection flag bound two-way to its data item's IsSelected property, and
 * mirrors that flag into the enclosing MyTreeView's MySelectedElement and MySelectedElements.
 * Three commands change the flag: a single select that first clears everything, a multi-select
 * limited to items of the type last selected, and a shift range select between the last selected
 * element and this item. The parent's lists are updated only in the flag's change callback, so
 * changes made from the data side are recorded too. Right-clicks on items already in the selection
 * are marked handled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using FENLARIA.PL.DocPaneViewModels;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.SL;

namespace FENLARIA.PL.ControlsBehavior
{
    public class SelectableTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// Registered as two-way by default, with IsSelectedChanged as the change callback that
        /// keeps the parent tree's selection lists in step with the flag.
        /// </summary>
        public static readonly DependencyProperty IsSelectedCustomProperty =
            DependencyProperty.Register(
                "IsSelectedCustom",
                typeof(bool),
                typeof(SelectableTreeViewItem),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(IsSelectedChanged))
        );

        /// <summary>
        /// Resolved from the host's services when each item is built, and used only for the
        /// shift-select failure message.
        /// </summary>
        private readonly StatusManager _statusManager = HostApp.GetSrv<StatusManager>();

        public List<BasePM> LastSelectedElements { get; set; } = new List<BasePM>();

        public ICommand SelectItemCommand { get; }
        public ICommand MultiSelectItemCommand { get; }
        public ICommand MultiShiftSelectItemCommand { get; }

        public bool IsSelectedCustom
        {
            get => (bool)GetValue(IsSelectedCustomProperty);
            set => SetValue(IsSelectedCustomProperty, value);
        }
        

        public SelectableTreeViewItem()
        {
            SelectItemCommand = new RelayCommand(SelectItem);
            MultiSelectItemCommand = new RelayCommand(MultiSelectItem);
            MultiShiftSelectItemCommand = new RelayCommand(MultiShiftSelectItem);
            
            // On each new data context the flag is rebound to that item's IsSelected, so it
            // follows whichever data item this container shows.
            DataContextChanged += OnDataBindingChanged;
        }
        
        /// <summary>
        /// Nested items also get this container type, so the commands and the callback work at
        /// every depth.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SelectableTreeViewItem();
        }

        private void OnDataBindingChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            BindingOperations.ClearBinding(this, IsSelectedCustomProperty);
            Binding myBinding = new Binding("IsSelected");
            myBinding.Mode = BindingMode.TwoWay;
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            SetBinding(IsSelectedCustomProperty, myBinding);            
        }

        /// <summary>
        /// On true, the data item becomes MySelectedElement and is added to MySelectedElements
        /// once. On false, it is removed. If the list is then empty, MySelectedElement is cleared,
        /// and if the removed item was MySelectedElement, the last remaining entry takes its place:
        /// with [A,B,C] and C current, deselecting C leaves [A,B] with B current.
        /// </summary>
        private static void IsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as SelectableTreeViewItem;
            item.InvalidateVisual();
            var parent = item.FindVisualParent<MyTreeView>(item);
            if ((bool)e.NewValue)
            {
                // Outside a MyTreeView nothing is recorded.
                if (parent is not {} _) return;
                parent.MySelectedElement = item.DataContext;
                // MySelectedElement is already set even when there is no list to add to.
                if (parent.MySelectedElements == null) return;
                if (!parent.MySelectedElements.Contains(item.DataContext))
                    parent.MySelectedElements.Add(item.DataContext);
            }
            else
            {
                if (parent == null || parent.MySelectedElements == null) return;
                parent.MySelectedElements.Remove(item.DataContext);
                if (parent.MySelectedElements.Count == 0)
                    parent.MySelectedElement = null;
                else if (object.Equals(parent.MySelectedElement, item.DataContext))
                    parent.MySelectedElement = parent.MySelectedElements[parent.MySelectedElements.Count - 1];
            }
        }

        private void SelectItem()
        {
            var parentControl = FindVisualParent<MyTreeView>(this);
            // The list is emptied first, so the callbacks fired by the clearing below find nothing
            // to remove and set MySelectedElement to null.
            parentControl.MySelectedElements.Clear();
            ClearAllSelection(parentControl);
            // Data items are also cleared through IsSelected, which reaches every BasePM in the
            // active schema, including items that have no generated container.
            foreach (var child in InheritanceHelper.GetAllChildren<BasePM>((parentControl.DataContext as TreeViewPageViewModelNew).ActiveAreaSchema))
            {
                if(child is null) continue;
                child.IsSelected = false;
            }
            // The clearing above has already set this item's flag to false, so the toggle ends
            // with the item selected.
            IsSelectedCustom = !IsSelectedCustom;
        }
        
        private void MultiSelectItem()
        {
            var parentControl = FindVisualParent<MyTreeView>(this);
            if (parentControl.MySelectedElements.Count > 0)
            {
                // A ctrl-click on an item whose type differs from the last selected element is
                // ignored; otherwise the flag toggles, so ctrl-clicking a selected item deselects
                // it.
                if (!parentControl.MySelectedElements[parentControl.MySelectedElements.Count - 1].GetType().Equals(DataContext.GetType())) return;
            }
            IsSelectedCustom = !IsSelectedCustom;
        }
        
        private void MultiShiftSelectItem()
        {
            var parentControl = FindVisualParent<MyTreeView>(this);
            if (parentControl.MySelectedElements.Count > 0)
            {
                // The nearest SelectableTreeViewItem above this one is its parent node; for
                // top-level items the tree itself is the parent.
                ItemsControl startParent = FindVisualParent<SelectableTreeViewItem>(this) ?? (ItemsControl)parentControl;
                // The anchor of the range is the last entry in MySelectedElements.
                var startBasePm = parentControl.MySelectedElements[parentControl.MySelectedElements.Count - 1] as BasePM;
                // The anchor needs a generated container; if it has none, a status message is
                // shown and nothing is selected.
                var targetContainer = FindSelectableTreeViewItem(parentControl, startBasePm);
                if(targetContainer == null)
                {
                    _statusManager.Message = $"{ResourceEmbeddedSrv.Instance.GetResource("Element")} {startBasePm.Name} " +
                                             $"{ResourceEmbeddedSrv.Instance.GetResource("cannotBeSelectedInThe")} " +
                                             ResourceEmbeddedSrv.Instance.GetResource("MultishiftSelectingHint");
                    return;
                }
                ItemsControl targetParent = FindVisualParent<SelectableTreeViewItem>(targetContainer) ?? (ItemsControl)parentControl;
                // A range is selected only when this item and the anchor have the same parent;
                // otherwise the click does nothing.
                if (Equals(startParent, targetParent))
                {
                    var primaryItemIndex = startParent.Items.IndexOf(DataContext);
                    var lastItemIndex = startParent.Items.IndexOf(startBasePm);
                    if (primaryItemIndex >= 0 && lastItemIndex >= 0)
                    {
                        // With this item at index 5 and the anchor at 2, indexes 2 to 5 are
                        // selected.
                        int start = Math.Min(primaryItemIndex, lastItemIndex);
                        int end = Math.Max(primaryItemIndex, lastItemIndex);

                        for (int i = start; i <= end; i++)
                        {
                            var itemContainer =
                                startParent.ItemContainerGenerator.ContainerFromIndex(i) as SelectableTreeViewItem;
                            // Only unselected containers are toggled, so the loop only adds to the
                            // selection, and indexes with no generated container are skipped.
                            if (itemContainer is not null && !itemContainer.IsSelectedCustom)
                            {
                                itemContainer.IsSelectedCustom = !itemContainer.IsSelectedCustom;
                            }
                        }
                        return;
                    }
                }
            }
            else
            {
                // With nothing selected yet, a shift-click acts as a single select.
                SelectItem();
            }
        }
        
        /// <summary>
        /// Searches the generated containers depth-first, comparing data contexts by reference, and
        /// returns null when the item has no generated container.
        /// </summary>
        private SelectableTreeViewItem FindSelectableTreeViewItem(ItemsControl parent, object dataContext)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                if (parent.ItemContainerGenerator.ContainerFromIndex(i) is SelectableTreeViewItem itemContainer)
                {
                    if (itemContainer.DataContext == dataContext)
                        return itemContainer;
                    var found = FindSelectableTreeViewItem(itemContainer, dataContext);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        private void ClearAllSelection(ItemsControl parent)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                if (parent.ItemContainerGenerator.ContainerFromIndex(i) is SelectableTreeViewItem child)
                {
                    child.IsSelectedCustom = false;
                    ClearAllSelection(child);
                }
            }
        }
        /// <summary>
        /// Walks up the visual tree one parent at a time and returns null when no ancestor is of
        /// type T.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;
            if (parentObject is T parent) return parent;
            return FindVisualParent<T>(parentObject);
        }
        
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
       
            var parent = FindVisualParent<MyTreeView>(this);
            if (parent == null || parent.MySelectedElements == null)
                return;

            // Marking the preview event handled means the right-button press is passed on as
            // handled, so the base item handling does not act on items already in the selection.
            if (parent.MySelectedElements.Contains(DataContext))
            {
                e.Handled = true;
            }
        }
    }
}
