/*
 * Hosts a DocumentViewer for an XPS view model, jumping to the model's start page when a document
 * is set and turning clicks on in-page hyperlinks into page jumps. The constructor watches the
 * viewer's Document property through a DependencyPropertyDescriptor and tracks DataContext
 * changes, and OnClosing unhooks both and disposes the data context if it is disposable. A flag,
 * reset only when the data context changes, limits the start-page jump to one per data context. A
 * link target is first looked up by its URI fragment in the model's LinkTargets map, and failing
 * that taken from the first run of digits in the fragment.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using FENLARIA.PL.ViewModels;

namespace FENLARIA.PL.Windows
{
    /// <summary>
    /// Логика взаимодействия для XpsViewerWindow.xaml
    /// </summary>
    public partial class XpsViewerWindow : BaseDialogWindow
    {
        /// <summary>
        /// Stays null when the data context is not an XpsViewerViewModel, which stops the
        /// start-page jump.
        /// </summary>
        private XpsViewerViewModel? _viewModel;
        /// <summary>
        /// True once the start page has been applied; cleared by a data context change, not by a
        /// document change.
        /// </summary>
        private bool _appliedToCurrentDocument;
        /// <summary>
        /// Kept so OnClosing can remove the same value-changed handler that was added.
        /// </summary>
        private DependencyPropertyDescriptor? _docDp;

        public XpsViewerWindow()
        {
            InitializeComponent();
            RemoveHelpButton();
            // Tunneling handler: marking the event handled keeps the bubbling MouseLeftButtonUp
            // from reaching handlers that skip handled events.
            DocViewer.PreviewMouseLeftButtonUp += OnDocViewerPreviewMouseLeftButtonUp;
            DataContextChanged += OnDataContextChanged;

            _docDp = DependencyPropertyDescriptor.FromProperty(DocumentViewerBase.DocumentProperty, typeof(DocumentViewer));
            _docDp?.AddValueChanged(DocViewer, OnDocumentChanged);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            DocViewer.PreviewMouseLeftButtonUp -= OnDocViewerPreviewMouseLeftButtonUp;
            DataContextChanged -= OnDataContextChanged;
            // Nulling the descriptor makes any later pass through here skip the removal.
            if (_docDp != null) { _docDp.RemoveValueChanged(DocViewer, OnDocumentChanged); _docDp = null; }
            (DataContext as IDisposable)?.Dispose();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Loaded += OnLoadedFocus;
        }

        private void OnDocViewerPreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // With no view model or no document the click is left to default handling.
                if (DataContext is not XpsViewerViewModel vm || DocViewer.Document is null)
                    return;

                if (e.OriginalSource is not System.Windows.DependencyObject source)
                    return;

                // Walks up the visual tree because the clicked element may sit inside the
                // UIElement that carries FixedPage.NavigateUri.
                System.Windows.DependencyObject? current = source;
                while (current is not null)
                {
                    if (current is System.Windows.UIElement el)
                    {
                        System.Uri? navUri = System.Windows.Documents.FixedPage.GetNavigateUri(el);
                        if (navUri is not null)
                        {
                            // Example: a link ending in "#Page_12" is looked up as "Page_12"; if
                            // it is not a key in LinkTargets, the regex takes "12", and the viewer
                            // goes to page 12 if the document has at least 12 pages.
                            string? fragment = ExtractFragment(navUri);
                            if (!string.IsNullOrWhiteSpace(fragment))
                            {
                                string normalized = System.Uri.UnescapeDataString(fragment);
                                int targetPageNumber = 0;
                                if (!vm.LinkTargets.TryGetValue(normalized, out targetPageNumber))
                                {
                                    var numericMatch = System.Text.RegularExpressions.Regex.Match(normalized, @"\d+");
                                    if (numericMatch.Success)
                                    {
                                        // A digit run too large for int throws here; the catch
                                        // below swallows it and the click stays unhandled.
                                        targetPageNumber = int.Parse(numericMatch.Value);
                                    }
                                }

                                // Pages are 1-based, so a target of 0 (nothing found) or one past
                                // PageCount leaves the click unhandled.
                                if (targetPageNumber >= 1 && targetPageNumber <= DocViewer.PageCount)
                                {
                                    DocViewer.Focus();
                                    DocViewer.GoToPage(targetPageNumber);
                                    e.Handled = true;
                                }
                            }
                            // The walk ends at the first element with a NavigateUri, whether or
                            // not it led to a jump.
                            break;
                        }
                    }
                    current = VisualTreeHelper.GetParent(current);
                }
            }
            catch (System.Exception)
            {
                // ignore and let default handling proceed
            }
        }

        /// <summary>
        /// Absolute URIs expose Fragment directly; relative ones are split at the first '#' of
        /// OriginalString instead. For example "#Page_3" gives "Page_3", while "doc#" gives null
        /// because nothing follows the '#'.
        /// </summary>
        private static string? ExtractFragment(System.Uri uri)
        {
            if (uri is null)
                return null;

            if (uri.IsAbsoluteUri)
            {
                if (!string.IsNullOrEmpty(uri.Fragment))
                    return uri.Fragment.TrimStart('#');
            }
            else
            {
                var original = uri.OriginalString;
                var idx = original.IndexOf('#');
                if (idx >= 0 && idx + 1 < original.Length)
                    return original[(idx + 1)..];
            }

            return null;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _viewModel = e.NewValue as XpsViewerViewModel;
            _appliedToCurrentDocument = false;
        }

        private void OnViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(XpsViewerViewModel.DocumentSequence))
            {
                if (sender is XpsViewerViewModel vm)
                {
                    Dispatcher.BeginInvoke(new Action(() => ApplyStartPage(vm)), System.Windows.Threading.DispatcherPriority.Loaded);
                }
            }
        }

        private void ApplyStartPage(XpsViewerViewModel vm)
        {
            int total = DocViewer.PageCount;
            if (total <= 0)
                return;

            // Clamps into 1..PageCount: zero or negative becomes 1, and with 5 pages a start page
            // of 9 becomes 5.
            int page = vm.StartPage <= 0 ? 1 : vm.StartPage;
            if (page > total) page = total;
            DocViewer.Focus();
            DocViewer.GoToPage(page);
        }

        private void OnDocumentChanged(object? sender, System.EventArgs e)
        {
            if (_appliedToCurrentDocument)
                return;
            // These returns leave the flag false, so a later document change can still apply the
            // start page.
            if (DocViewer.Document is null || _viewModel is null)
                return;

            // Перейти на указанную страницу. Переход внешней ссылки выполняется обработчиком клика по гиперссылке.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Runs later at Loaded priority; if PageCount is still 0 then, the jump is skipped
                // and the flag stays false.
                int total = DocViewer.PageCount;
                if (total <= 0) return;
                // Same clamp as ApplyStartPage: with 5 pages a start page of 0 gives 1 and 9 gives
                // 5.
                int page = _viewModel.StartPage <= 0 ? 1 : _viewModel.StartPage;
                if (page > total) page = total;
                DocViewer.Focus();
                DocViewer.GoToPage(page);
                _appliedToCurrentDocument = true;
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void OnLoadedFocus(object sender, RoutedEventArgs e)
        {
            DocViewer.Focus();
        }
    }
}
