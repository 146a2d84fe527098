/*
 * A combo box with a search box whose item list narrows as SearchText changes. A change to
 * SearchText installs a case-insensitive filter on the default view of Items. Closing the
 * drop-down clears the text, which shows every item again. Opening it moves keyboard focus into
 * the template's search box.
 */
namespace FENLARIA.PL.UserControls
{
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for <see cref="SearchableComboBoxControl.xaml"/>.
    /// </summary>
    public partial class SearchableComboBoxControl : UserControl
    {
        public SearchableComboBoxControl()
        {
            InitializeComponent();
        }

        public IEnumerable Items
        {
            get => (IEnumerable)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public object ItemTemplate
        {
            get => GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(nameof(Items), typeof(IEnumerable), typeof(SearchableComboBoxControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(SearchableComboBoxControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(nameof(ItemTemplate), typeof(object), typeof(SearchableComboBoxControl), new PropertyMetadata(null));
        /// <summary>
        /// Only this property has a change callback, so changing Items or SelectedItem alone does
        /// not re-apply the filter.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(SearchableComboBoxControl), new FrameworkPropertyMetadata(string.Empty, OnPropertyChanged));

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SearchableComboBoxControl;

            if (control is null)
            {
                return;
            }

            // The default view is shared by every control bound to the same collection, so the
            // filter applies there too. Null Items gives a null view, and no filter is installed.
            var collection = CollectionViewSource.GetDefaultView(control.Items);
            // Captured now, so the filter keeps this text until the next change installs a new
            // filter. SelectedItem is read each time an item is tested.
            var searchText = control.SearchText;

            if (collection is not null)
            {
                // Empty text passes everything. With SelectedItem "Room A" and search "b", "Room
                // B" matches the search. "Room A" also passes because it contains the selected
                // text.
                collection.Filter = (item) => string.IsNullOrEmpty(searchText) ||
                    item.ToString().ToLower().Contains(searchText.ToLower()) ||
                    (control.SelectedItem is not null && item.ToString().ToLower().Contains(control.SelectedItem.ToString().ToLower()));

                collection.Refresh();
            }
        }

        private void OnDropDownClose(object sender, System.EventArgs e)
        {
            // Clearing runs the callback with empty text, so the next opening starts from the full
            // list.
            this.SearchText = string.Empty;
        }

        private void OnDropDownOpened(object sender, System.EventArgs e)
        {
            if (sender is ComboBox comboBox &&
                comboBox.Template is not null)
            {
                // If the template has no TextBox by this name, focus stays where it is.
                var childTextBox = comboBox.Template.FindName("SearchTextBox", comboBox);

                if (childTextBox is TextBox searchBox)
                {
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        searchBox.Focus();
                        Keyboard.Focus(searchBox);
                    }, System.Windows.Threading.DispatcherPriority.Render);
                }
            }
        }
    }
}
