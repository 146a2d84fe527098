/*
 * Holds the new and previous usage-type selections of an area, each paired with a filterable
 * ComboBox view and a search string. Typing a search string applies a case-insensitive text filter
 * to its view. Choosing a usage type clears that filter. The paired flags stop a search-text write
 * that happens while a selection is being applied from re-filtering the list.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FENLARIA.PL.Models
{
    /// <summary>
    /// Base Area Data PM
    /// </summary>
    public class BaseAreaDataPM : ObservableObject
    {
        #region Public Propeties

        private MuniCodePM _usageTypeNew;
        /// <summary>
        /// Usage type new
        /// </summary>
        public MuniCodePM UsageTypeNew
        {
            get => _usageTypeNew;
            set
            {
                // Only runs when the value really changes: the flag is lowered so that any
                // SearchQuery_1 write raised by the notification or the refresh below does not
                // reinstall the filter, and the full list is shown again.
                if (SetProperty(ref _usageTypeNew, value))
                {
                    _isPropertyChange1 = false;
                    OnPropertyChanged(nameof(UsageTypeNew));

                    if (ViewCode_1 != null)
                    {
                        ViewCode_1.Filter = null;
                        ViewCode_1.Refresh();
                    }
                    // Raised again at the end, so the suppression covers only writes made inside
                    // this setter.
                    _isPropertyChange1 = true;
                }
            }
        }

        /// <summary>
        /// Usage type prev
        /// </summary>
        private MuniCodePM _usageTypePrev;
        public MuniCodePM UsageTypePrev
        {
            get => _usageTypePrev;
            set
            {
                // Same sequence as UsageTypeNew, but for the previous type, using ViewCode_2 and
                // _isPropertyChange2.
                if (SetProperty(ref _usageTypePrev, value))
                {
                    _isPropertyChange2 = false;
                    OnPropertyChanged(nameof(UsageTypePrev));

                    if (ViewCode_2 != null)
                    {
                        ViewCode_2.Filter = null;
                        ViewCode_2.Refresh();
                    }
                    _isPropertyChange2 = true;
                }
            }
        }

        private ICollectionView _viewCode_1;
        /// <summary>
        /// Коллекция для фильтрации в ComboBox
        /// </summary>
        public ICollectionView ViewCode_1
        {
            get => _viewCode_1;
            set
            {
                SetProperty(ref _viewCode_1, value);
                OnPropertyChanged(nameof(ViewCode_1));
            }
        }

        private ICollectionView _viewCode_2;
        /// <summary>
        /// Коллекция для фильтрации в ComboBox
        /// </summary>
        public ICollectionView ViewCode_2
        {
            get => _viewCode_2;
            set
            {
                SetProperty(ref _viewCode_2, value);
                OnPropertyChanged(nameof(ViewCode_2));
            }
        }

        private string _searchQuery_1 = string.Empty;
        /// <summary>
        /// Строка поиска
        /// </summary>
        public string SearchQuery_1
        {
            get => _searchQuery_1;
            // The body runs even when the value is unchanged, so setting the same text again
            // re-applies the filter. ViewCode_1 must be assigned before filtering is enabled.
            set
            {
                SetProperty(ref _searchQuery_1, value);
                OnPropertyChanged(nameof(SearchQuery_1));
                
                if (_isPropertyChange1)
                {
                    ViewCode_1.Filter = FilterCode_1;
                    ViewCode_1.Refresh();
                }
                // Always re-armed, so a suppressed write affects only that one write.
                _isPropertyChange1 = true;
            }
        }

        private string _searchQuery_2 = string.Empty;
        /// <summary>
        /// Строка поиска
        /// </summary>
        public string SearchQuery_2
        {
            get => _searchQuery_2;
            set
            {
                SetProperty(ref _searchQuery_2, value);
                OnPropertyChanged(nameof(SearchQuery_2));
                
                if (_isPropertyChange2)
                {
                    ViewCode_2.Filter = FilterCode_2;
                    ViewCode_2.Refresh();
                }
                _isPropertyChange2 = true;
            }
        }

        /// <summary>
        /// False only while UsageTypeNew is being applied. It gates whether SearchQuery_1 filters
        /// ViewCode_1.
        /// </summary>
        private bool _isPropertyChange1 = true;

        private bool FilterCode_1(object a)
        {
            // Entries that are not MuniCodePM are always hidden.
            if (a is not MuniCodePM item)
                return false;

            // An empty query keeps everything. Otherwise an entry stays if its text contains the
            // query or the current selection's text, ignoring case. Example: with query "res" and
            // "Office" selected, "Office" still stays visible.
            return string.IsNullOrEmpty(SearchQuery_1) ||
                item.ToString().ToLower().Contains(SearchQuery_1.ToLower()) ||
                (UsageTypeNew != null && item.ToString().ToLower().Contains(UsageTypeNew.ToString().ToLower()));
        }

        private bool _isPropertyChange2 = true;

        /// <summary>
        /// Mirrors FilterCode_1 for ViewCode_2, matching on SearchQuery_2 and UsageTypePrev.
        /// </summary>
        private bool FilterCode_2(object a)
        {
            if (a is not MuniCodePM item)
                return false;

            return string.IsNullOrEmpty(SearchQuery_2) ||
                item.ToString().ToLower().Contains(SearchQuery_2.ToLower()) ||
                (UsageTypePrev != null && item.ToString().ToLower().Contains(UsageTypePrev.ToString().ToLower()));
        }

        #endregion
    }
}
