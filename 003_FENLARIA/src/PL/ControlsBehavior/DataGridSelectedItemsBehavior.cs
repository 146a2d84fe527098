/*
 * Keeps a DataGrid's selection and a bound IList in step in both directions through attached
 * properties. Setting SelectedItems, or switching IsEnabled on, subscribes the grid: selection
 * changes in the grid are copied into the list, and change notifications from the list are copied
 * into the grid. Items of type BasePM also get their IsSelected flag set to match. A per-grid
 * token remembers which list was subscribed, and a static list of subscribed grids lets the shared
 * collection handler find the grid a changed list belongs to. Full resyncs run when the grid
 * loads, when its ItemsSource changes and when a new list is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FENLARIA.PL.Models;
using FENLARIA.PL.ViewModels;


namespace FENLARIA.PL.ControlsBehavior
{
   
    public static class DataGridSelectedItemsBehavior
    {
        
        /// <summary>
        /// A list that implements INotifyCollectionChanged is also watched, so its own changes
        /// reach the grid; any other IList only receives changes from the grid.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.RegisterAttached(
            "SelectedItems", 
            typeof(IList),
            typeof(DataGridSelectedItemsBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                                          OnSelectedItemsChanged));

        public static void SetSelectedItems(DependencyObject element, IList? value) {
            element.SetValue(SelectedItemsProperty, value);
        }

        public static IList GetSelectedItems(DependencyObject element) {
            return (IList)element.GetValue(SelectedItemsProperty);
        }

        
        /// <summary>
        /// Defaults to true, so the callback fires only when the value actually changes, and a grid
        /// is subscribed just by setting SelectedItems. Setting it to false detaches everything,
        /// and later SelectedItems changes are ignored until it is set back.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(DataGridSelectedItemsBehavior),
            new PropertyMetadata(true, OnIsEnabledChanged));


        public static void SetIsEnabled(DependencyObject element, bool value) {
            element.SetValue(IsEnabledProperty, value);
        }

        public static bool GetIsEnabled(DependencyObject element) {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Shared across all grids, this list lets OnSourceCollectionChanged map a changed list
        /// back to its grid. A grid is added in Subscribe and removed in Unsubscribe.
        /// </summary>
        private static readonly List<DataGrid> SubscribedGrids = new List<DataGrid>();

        /// <summary>
        /// Holds the list the grid was subscribed to, so Unsubscribe detaches from that same
        /// instance even after the SelectedItems value has changed. A null token means the grid is
        /// not subscribed.
        /// </summary>
        private static readonly DependencyProperty SubscriptionTokenProperty =
            DependencyProperty.RegisterAttached(
                "DgsbSubToken",
                typeof(SubscriptionToken),
                typeof(DataGridSelectedItemsBehavior),
                new PropertyMetadata(null)
            );

        private static void SetSubscriptionToken(DependencyObject element, SubscriptionToken? value) {
            element.SetValue(SubscriptionTokenProperty, value);
        }

        private static SubscriptionToken? GetSubscriptionToken(DependencyObject element) {
            return (SubscriptionToken?)element.GetValue(SubscriptionTokenProperty);
        }

        private static void OnIsEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is not DataGrid dataGrid) {
                return;
            }

            // Turning the behaviour on subscribes but does not sync right away; the grid catches
            // up on its next Loaded event or ItemsSource change.
            if ((bool)e.NewValue) {
                Subscribe(dataGrid, GetSelectedItems(dataGrid));
            } else {
                Unsubscribe(dataGrid);
            }
        }


        private static void OnSelectedItemsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is not DataGrid dataGrid)
            {
                return;
            }
            
            if (!GetIsEnabled(dataGrid))
            {
                return;
            }
            
            // A null or non-IList value still subscribes. The sync then clears the grid's
            // selection and sets IsSelected to false on every BasePM item.
            IList? newSelectedItems = e.NewValue as IList;
            Subscribe(dataGrid,newSelectedItems);
            SyncSelection(dataGrid,newSelectedItems);
        }


        
        private static void Subscribe(DataGrid dataGrid, IList? selectedItems) {
            // Unsubscribing first keeps each handler attached only once, even when Subscribe runs
            // again for a new list.
            Unsubscribe(dataGrid);

            var token = new SubscriptionToken {
                Grid = dataGrid,
                SelectedItems = selectedItems
            };
            SetSubscriptionToken(dataGrid, token);
            SubscribedGrids.Add(dataGrid);

            dataGrid.SelectionChanged += OnDataGridSelectionChanged;

            dataGrid.Loaded += OnDataGridLoaded;

            // ItemsSource has no change event of its own, so a property descriptor is used to hear
            // about new sources and resync against them.
            DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid))
                ?.AddValueChanged(dataGrid, OnItemsSourceChanged);

            if (selectedItems is INotifyCollectionChanged notifyCollection) {
                notifyCollection.CollectionChanged += OnSourceCollectionChanged;
            }
        }

        private static void Unsubscribe(DataGrid dataGrid)
        {
            var token = GetSubscriptionToken(dataGrid);
            if (token is null)
            {
                return;
            }
            
            dataGrid.SelectionChanged -= OnDataGridSelectionChanged;
            dataGrid.Loaded -= OnDataGridLoaded;

            DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid))
                ?.RemoveValueChanged(dataGrid, OnItemsSourceChanged);

            if (token.SelectedItems is INotifyCollectionChanged notifyCollection)
            {
                notifyCollection.CollectionChanged -= OnSourceCollectionChanged;
            }

            SubscribedGrids.Remove(dataGrid);
            SetSubscriptionToken(dataGrid, null);
        }

        private static void OnDataGridLoaded(object sender, RoutedEventArgs e) {
            if (sender is not DataGrid dataGrid) {
                return;
            }

            SyncSelection(dataGrid, GetSelectedItems(dataGrid));
        }

        private static void OnItemsSourceChanged(object? sender, EventArgs e) {
            if (sender is not DataGrid dataGrid) {
                return;
            }

            SyncSelection(dataGrid, GetSelectedItems(dataGrid));
        }

        private static void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            // The handler is shared by every grid, so the sender list is matched by reference
            // against each grid's token. Every subscribed grid is searched, and the first
            // match ends the search.
            var dataGrids = SubscribedGrids.ToList();

            foreach (var dataGrid in dataGrids) {
                var token = GetSubscriptionToken(dataGrid);
                if (token?.SelectedItems == sender) {
                    // Reset carries no item lists, so the grid's selection is cleared and every
                    // BasePM in its ItemsSource is marked unselected.
                    if (e.Action == NotifyCollectionChangedAction.Reset) {
                        dataGrid.SelectedItems.Clear();
                        UpdateIsSelected(dataGrid, null, false);
                    } else {
                        if (e.OldItems is not null) {
                            foreach (var item in e.OldItems) {
                                // Removing from the grid raises SelectionChanged, which tries to
                                // remove the item from the bound list again; the item is already
                                // gone there.
                                dataGrid.SelectedItems.Remove(item);

                                if (item is BasePM {} adComponentPM) {
                                    adComponentPM.IsSelected = false;
                                }
                            }
                        }
                        if (e.NewItems is not null) {
                            foreach (var item in e.NewItems) {
                                // The Contains check avoids adding an item twice, and the
                                // resulting SelectionChanged finds the item already in the bound
                                // list and does not add it again.
                                if (!dataGrid.SelectedItems.Contains(item)) {
                                    dataGrid.SelectedItems.Add(item);
                                }

                                if (item is BasePM {} adComponentPM) {
                                    adComponentPM.IsSelected = true;
                                }
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors user selection into the bound list. The sender is cast directly because this
        /// handler is attached only to DataGrids.
        /// </summary>
        private static void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs e) {
            IList? selectedItems = GetSelectedItems((DataGrid)sender);
            if (selectedItems is null) {
                return;
            }

            if (e.RemovedItems is not null) {
                foreach (var item in e.RemovedItems) {
                    selectedItems.Remove(item);

                    if (item is BasePM { } adComponentPM) {
                        adComponentPM.IsSelected = false;
                    }
                }
            }

            if (e.AddedItems is not null) {
                foreach (var item in e.AddedItems) {
                    // Adding only missing items keeps the list free of duplicates; the
                    // CollectionChanged raised by the add comes back to OnSourceCollectionChanged,
                    // whose own Contains check stops it there.
                    if (!selectedItems.Contains(item)) {
                        selectedItems.Add(item);
                    }

                    if (item is BasePM { } adComponentPM) {
                        adComponentPM.IsSelected = true;
                    }
                }
            }
        }

        private static void SyncSelection(DataGrid dataGrid, IList? selectedItems) {
            // The grid handler is detached while the selection is rebuilt; otherwise Clear would
            // raise SelectionChanged and remove every item from the bound list before it is copied
            // back into the grid.
            dataGrid.SelectionChanged -= OnDataGridSelectionChanged;

            try {
                dataGrid.SelectedItems.Clear();
                if (selectedItems is not null) {
                    foreach (var item in selectedItems) {
                        if (!dataGrid.SelectedItems.Contains(item)) {
                            dataGrid.SelectedItems.Add(item);
                        }
                    }
                }

                UpdateIsSelected(dataGrid, selectedItems);
            } finally {
                // The handler is reattached in finally, so the two-way link survives an exception
                // during the rebuild.
                dataGrid.SelectionChanged += OnDataGridSelectionChanged;
            }
        }

        /// <summary>
        /// Walks the grid's ItemsSource rather than the bound list, so BasePM items not in the list
        /// are set to false. A non-null isSelected forces every item to that value; otherwise
        /// membership in selectedItems decides, and a null list counts as empty.
        /// </summary>
        private static void UpdateIsSelected(DataGrid dataGrid, IList? selectedItems = null, bool? isSelected = null) {
            var dataGridItemsSource = dataGrid.ItemsSource;

            if (dataGridItemsSource is null) {
                return;
            }

            foreach (var item in dataGridItemsSource) {
                if (item is BasePM {} adComponentPM) {
                    if (isSelected is not null) {
                        adComponentPM.IsSelected= (bool)isSelected;
                    } else {
                        bool contains = selectedItems is not null && selectedItems.Contains(item);
                        adComponentPM.IsSelected = contains;
                    }
                }
            }
        }

        /// <summary>
        /// Per-grid record stored in the attached token property. Its SelectedItems is read back by
        /// Unsubscribe and OnSourceCollectionChanged to detach and match the list.
        /// </summary>
        private class SubscriptionToken
        {
            private DataGrid? dataGrid;
            
            private IList? selectedItems;

            public DataGrid? Grid {
                get => dataGrid;
                set => dataGrid = value;
            }

            public IList? SelectedItems {
                get => selectedItems;
                set => selectedItems = value;
            }
        }
    }


}
