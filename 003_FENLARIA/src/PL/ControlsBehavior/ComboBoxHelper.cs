/*
 * Adds three opt-in behaviours to WPF ComboBox controls through attached properties, each wired up
 * in its property-changed callback. SearchText installs a filter on the default collection view of
 * the ItemsSource, so every control sharing that view sees the same filtering.
 * EnableKeyboardNavigation and CommitCommand each hook PreviewKeyDown with handledEventsToo, so
 * they still run after the control marks a key handled. CommitCommand also listens for the
 * drop-down opening and closing: opening records the current selection in a private attached
 * property, and closing runs the command only when the selection has changed since then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace FENLARIA.PL.ControlsBehavior {
    public static class ComboBoxHelper {
        /// <summary>
        /// Changing this value rebuilds and reapplies the filter, and setting it to an empty string
        /// shows all items again. Setting it while ItemsSource is null does nothing, and the filter
        /// is not applied later when ItemsSource arrives.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.RegisterAttached("SearchText", typeof(string), typeof(ComboBoxHelper),
                                                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender,
                                                                              OnSearchTextChanged));

        public static void SetSearchText(DependencyObject element, string value) {
            element.SetValue(SearchTextProperty, value);
        }

        public static string GetSearchText(DependencyObject element) {
            return (string)element.GetValue(SearchTextProperty);
        }

        private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is not ComboBox comboBox) {
                return;
            }

            if (comboBox.ItemsSource is null) {
                return;
            }

            // A null value is treated as empty, which turns filtering off in the predicate below.
            string searchText = e.NewValue as string ?? string.Empty;

            // GetDefaultView returns the view shared by every control bound to the same
            // collection, so the filter set here applies to all of them.
            var view = CollectionViewSource.GetDefaultView(comboBox.ItemsSource);
            if (view is null) {
                return;
            }

            // Both strings are lowered once here and captured by the filter, so the selection kept
            // visible is the one current when the text changed, not one at a later refresh.
            // Lowering uses the current culture.
            string? searchTextLower = searchText.ToLower();
            string? selectedItemTextLower = comboBox.SelectedItem?.ToString()?.ToLower();

            // An item stays visible when its text contains the search text, or when its text
            // contains the selected item's text, so the current selection is not filtered out.
            // Example: items Apple, Banana and Cherry, with Cherry selected and search text "an":
            // Banana matches the search, Cherry matches its own text, and Apple is hidden.
            view.Filter = item => {
                if (string.IsNullOrEmpty(searchTextLower)) {
                    return true;
                }

                string itemText = item?.ToString()?.ToLower() ?? string.Empty;

                if (itemText.Contains(searchTextLower)) {
                    return true;
                }

                return !string.IsNullOrEmpty(selectedItemTextLower) && itemText.Contains(selectedItemTextLower);
            };
            // Refresh reapplies the new predicate to the view at once.
            view.Refresh();
        }


        public static readonly DependencyProperty EnableKeyboardNavigationProperty =
            DependencyProperty.RegisterAttached("EnableKeyboardNavigation", typeof(bool), typeof(ComboBoxHelper), new PropertyMetadata(false, OnEnableKeyboardNavigationChanged));

        public static void SetEnableKeyboardNavigation(DependencyObject element, bool value) {
            element.SetValue(EnableKeyboardNavigationProperty, value);
        }

        public static bool GetEnableKeyboardNavigation(DependencyObject element) {
            return (bool)element.GetValue(EnableKeyboardNavigationProperty);
        }

        /// <summary>
        /// True attaches the key handler and false detaches it; both use the same cached delegate,
        /// so RemoveHandler matches the one AddHandler registered.
        /// </summary>
        private static void OnEnableKeyboardNavigationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is not ComboBox comboBox) {
                return;
            }

            if ((bool)e.NewValue) {
                // handledEventsToo is true, so the handler still runs if another handler already
                // marked the key as handled.
                comboBox.AddHandler(UIElement.PreviewKeyDownEvent, KeyboardNavigationHandler, true);
            } else {
                comboBox.RemoveHandler(UIElement.PreviewKeyDownEvent, KeyboardNavigationHandler);
            }
        }


        private static readonly KeyEventHandler KeyboardNavigationHandler = OnKeyboardNavigationPreviewKeyDown;

        private static void OnKeyboardNavigationPreviewKeyDown(object sender, KeyEventArgs e) {
            // Keys are only handled while the drop-down is open; when it is closed, the ComboBox
            // keeps its normal key handling.
            if (sender is not ComboBox comboBox || !comboBox.IsDropDownOpen) {
                return;
            }

            // Enter closes the list and keeps the selection already made with the arrow keys. When
            // CommitCommand is also set, whichever Enter handler runs first closes the list, and
            // the other returns because IsDropDownOpen is already false.
            if (e.Key == Key.Enter) {
                comboBox.IsDropDownOpen = false;
                e.Handled = true;

                return;
            }

            if (e.Key==Key.Up||e.Key==Key.Down) {

                if (comboBox.Items.Count == 0) {
                    return;
                }

                // With no selection, IndexOf returns -1, and the start index is put just outside
                // the list on the side the key moves from, so Down selects the first item and Up
                // the last. Example with 3 items: Down gives -1 + 1 = 0, and Up gives 3 - 1 = 2.
                int index = comboBox.Items.IndexOf(comboBox.SelectedItem);
                if (index < 0) {
                    index = e.Key == Key.Down ? -1 : comboBox.Items.Count;
                }

                int newIndex = index + (e.Key == Key.Down ? 1 : -1);

                // Movement is clamped rather than wrapped: Up on index 0 stays at 0, and Down on
                // the last index stays there.
                if (newIndex < 0) {
                    newIndex = 0;
                }

                else if (newIndex >= comboBox.Items.Count) {
                    newIndex = comboBox.Items.Count - 1;
                }

                comboBox.SelectedIndex = newIndex;
                // ContainerFromIndex returns null when no container has been generated for that
                // index, and then the list is not scrolled.
                if (comboBox.ItemContainerGenerator.ContainerFromIndex(newIndex) is ComboBoxItem item) {
                    item.BringIntoView();
                }

                // Marking the key handled keeps later handlers that ignore handled events from
                // acting on the same key press.
                e.Handled = true;
            }
        }
          
        

        /// <summary>
        /// Command run after the drop-down closes with a changed selection. Handlers are attached
        /// only when the value goes from null to a command and detached only when it returns to
        /// null, so replacing one command with another keeps the existing handlers.
        /// </summary>
        public static readonly DependencyProperty CommitCommandProperty =
            DependencyProperty.RegisterAttached(
                "CommitCommand",
                typeof(ICommand),
                typeof(ComboBoxHelper),
                new PropertyMetadata(null, OnCommitCommandChanged));

        public static void SetCommitCommand(DependencyObject element, ICommand value) {
            element.SetValue(CommitCommandProperty, value);
        }

        public static ICommand GetCommitCommand(DependencyObject element) {
            return (ICommand)element.GetValue(CommitCommandProperty);
        }


        /// <summary>
        /// Optional argument for CommitCommand; when it is null, the newly selected item is passed
        /// instead.
        /// </summary>
        public static readonly DependencyProperty CommitCommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "CommitCommandParameter",
                typeof(object),
                typeof(ComboBoxHelper),
                new PropertyMetadata(null)
            );

        public static void SetCommitCommandParameter(DependencyObject element, object? value) {
            element.SetValue(CommitCommandParameterProperty, value);
        }

        public static object GetCommitCommandParameter(DependencyObject element) {
            return element.GetValue(CommitCommandParameterProperty);
        }


        /// <summary>
        /// Private per-control record of the selection that was current when the drop-down opened,
        /// or that was last committed; it is compared against the selection on close.
        /// </summary>
        private static readonly DependencyProperty LastCommittedSelectionProperty =
            DependencyProperty.RegisterAttached(
                "LastCommittedSelection",
                typeof(object),
                typeof(ComboBoxHelper),
                new PropertyMetadata(null)
            );

        private static void SetLastCommittedSelection(DependencyObject element, object value) {
            element.SetValue(LastCommittedSelectionProperty, value);
        }

        private static object GetLastCommittedSelection(DependencyObject element) {
            return element.GetValue(LastCommittedSelectionProperty);
        }

        private static void OnCommitCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is not ComboBox comboBox) {
                return;
            }

            if (e.OldValue is null && e.NewValue is not null) {
                comboBox.DropDownOpened += DropDownOpenedHandler;
                comboBox.DropDownClosed += DropDownClosedHandler;
                comboBox.AddHandler(UIElement.PreviewKeyDownEvent, CommitPreviewKeyDownHandler, true);
            } else if (e.OldValue is not null && e.NewValue is null) {
                comboBox.DropDownOpened -= DropDownOpenedHandler;
                comboBox.DropDownClosed -= DropDownClosedHandler;
                comboBox.RemoveHandler(UIElement.PreviewKeyDownEvent, CommitPreviewKeyDownHandler);
            }
        }

        private static readonly EventHandler DropDownOpenedHandler = OnDropDownOpened;

        /// <summary>
        /// Recording the selection at opening gives the baseline, so browsing the list and closing
        /// it on the same item runs no command.
        /// </summary>
        private static void OnDropDownOpened(object? sender, EventArgs e) {
            if (sender is ComboBox comboBox) {
                SetLastCommittedSelection(comboBox, comboBox.SelectedItem);
            }
        }

        private static readonly EventHandler DropDownClosedHandler = OnDropDownClosed;

        private static void OnDropDownClosed(object? sender, EventArgs e) {
            if(sender is ComboBox comboBox) {
                CommitSelection(comboBox);
            }
        }

        private static readonly KeyEventHandler CommitPreviewKeyDownHandler = OnCommitPreviewKeyDown;

        /// <summary>
        /// Enter only closes the open drop-down; the commit itself happens in the DropDownClosed
        /// handler that closing triggers.
        /// </summary>
        private static void OnCommitPreviewKeyDown(object sender, KeyEventArgs e) {
            if (sender is not ComboBox comboBox || !comboBox.IsDropDownOpen) {
                return;
            }

            if (e.Key != Key.Enter) {
                return;
            }

            comboBox.IsDropDownOpen = false;
            e.Handled = true;
        }

        /// <summary>
        /// Example: with A selected on open, B selected on close and no parameter set,
        /// CanExecute(B) and Execute(B) run, and B becomes the new baseline.
        /// </summary>
        private static void CommitSelection(ComboBox comboBox) {
            ICommand commitCommand = GetCommitCommand(comboBox);
            if (commitCommand is null) {
                return;
            }

            object lastItem = GetLastCommittedSelection(comboBox);
            object selectedItem = comboBox.SelectedItem;

            // object.Equals handles nulls, so closing with nothing selected both before and after
            // also returns early.
            if (Equals(lastItem, selectedItem)) {
                return;
            }

            object parameter = GetCommitCommandParameter(comboBox) ?? selectedItem;

            if (commitCommand.CanExecute(parameter)) {
                commitCommand.Execute(parameter);
            }

            // The baseline is updated even when CanExecute returned false and nothing ran.
            SetLastCommittedSelection(comboBox, selectedItem);
        }
    }
}
