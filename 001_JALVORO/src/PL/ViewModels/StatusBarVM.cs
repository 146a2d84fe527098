/*
 * Status bar view model holding the message text, the progress bar state and a search-cancel flag.
 * Every UI change is marshalled to the dispatcher. UpdateProgressBar queues its update with
 * BeginInvoke at Background priority on HostApp.HostVM.HostDispatcher. The commands use Invoke on
 * MainView's dispatcher at Normal priority, which blocks the caller until the update is applied.
 * Hiding the progress bar re-enables the search box of the catalog browser when that is the
 * current work panel. CancelSearchCmd puts back the catalog clone saved in MainVM.TmpCatalogMClone
 * and resets the browser's search state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;

using RENTERIX.PL.Views;
using System.Windows.Controls;
using RENTERIX.PL;
using RENTERIX.PL.Utils;

namespace RENTERIX.PL.ViewModels
{
    public class StatusBarVM
        : BaseVM
    {
        public string Message
        {
            get { return _message; }
            set
            {
                SetProperty(ref _message, value, nameof(Message));
                OnPropertyChanged(nameof(Message));
            }
        }
        /// <summary>
        /// Writes straight to the TextBlock named MB3 in MainView, bypassing the Message binding.
        /// If FindName finds no TextBlock, the as-cast yields null and the assignment throws.
        /// </summary>
        private void UpdateMessage(string message)
        {
            TextBlock textBlock = (HostApp.IHstApp.GetService<MainView>().FindName("MB3") as TextBlock);
            textBlock.Text = message;
        }

        private bool _progressVis;
        public bool ProgressVis
        {
            get { return _progressVis; }
            // Every assignment runs _TreeViewChangeStatus, whether or not the value changed.
            set { SetProperty(ref _progressVis, value, nameof(ProgressVis)); OnPropertyChanged(nameof(ProgressVis)); _TreeViewChangeStatus(); }
        }


        private void _TreeViewChangeStatus()
        {
            // Only hiding matters here. Showing the progress bar does not disable the search box
            // in this method.
            if (!_progressVis)
            {
                var workView = HostApp.IHstApp.GetService<MainVM>().WorkPanelView;
                if (workView is CatalogBrowserTreeView)
                {
                    // The work panel's DataContext must be a CatalogBrowserTreeVM for the
                    // assignment below to succeed.
                    var _cbtVM = (workView as FrameworkElement).DataContext as CatalogBrowserTreeVM;
                    _cbtVM.IsEnabledSearchTxt = true;
                    
                }
            }
        }


        public string ProgressMsg
        {
            get { return _progressMsg; }
            set { SetProperty(ref _progressMsg, value, nameof(ProgressMsg)); OnPropertyChanged(nameof(ProgressMsg)); }
        }
        public double ProgressMax
        {
            get { return _progressMax; }
            set { SetProperty(ref _progressMax, value, nameof(ProgressMax)); OnPropertyChanged(nameof(ProgressMax)); }
        }

        private double _progressVal;
        public double ProgressVal
        {
            get { return _progressVal; }
            set { SetProperty(ref _progressVal, value, nameof(ProgressVal)); OnPropertyChanged(nameof(ProgressVal)); }
        }

        private bool _cancelSearch;
        public bool CancelSearch
        {
            get { return _cancelSearch; }
            set
            {
                SetProperty(ref _cancelSearch, value, nameof(CancelSearch));
                OnPropertyChanged(nameof(CancelSearch));
            }
        }

        public bool ProgressIsInterminet
        {
            get { return _progressIsInterminet; }
            set { SetProperty(ref _progressIsInterminet, value, nameof(ProgressIsInterminet)); OnPropertyChanged(nameof(ProgressIsInterminet)); }
        }
        /// <summary>
        /// BeginInvoke returns at once and the values are applied later in the order listed.
        /// ProgressVis comes first, so hiding re-enables the search box before the message and
        /// range are updated. A null msg becomes an empty string. By default the bar is
        /// indeterminate with max and value 0.
        /// </summary>
        public void UpdateProgressBar(string msg, bool show, bool progressIsCanceled = false, bool isInterminet = true, double max = 0, double val = 0)
        {
            HostApp.HostVM.HostDispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(
                () =>
                {
                    this.ProgressVis = show;
                    this.ProgressMsg = msg ?? "";
                    this.ProgressIsInterminet = isInterminet;
                    this.ProgressMax = max;
                    this.ProgressVal = val;
                }));
        }

        private string _message = string.Empty;
        private string _progressMsg = string.Empty;
        /// <summary>
        /// Progress max is 100 until the first update replaces it.
        /// </summary>
        private double _progressMax = 100;
        private bool _progressIsInterminet = true;
        /// <summary>
        /// Priority used by the synchronous Invoke calls in the commands and the helpers below.
        /// </summary>
        private const DispatcherPriority CONS_DISPATCHER_PRIORITY =
           System.Windows.Threading.DispatcherPriority.Normal;

        public StatusBarVM()
        {
            InitCmd();
        }
        public RelayCommand<string> SetMsgCmd { get; private set; }
        public RelayCommand<bool> ShowProgressCmd { get; private set; }
        public RelayCommand<string> SetProgressMsgCmd { get; private set; }
        public RelayCommand<List<object>> SetProgressCmd { get; private set; }
        public RelayCommand CancelSearchCmd { get; private set; }

        private void InitCmd()
        {
            SetMsgCmd = new RelayCommand<string>(
                (pmtr) =>
                {
                    SetMessage(pmtr);
                },
                (pmtr) => { return true; });

            ShowProgressCmd = new RelayCommand<bool>(
                (pmtr) =>
                {
                    // Invoke waits until the UI thread has applied the visibility.
                    HostApp.IHstApp.GetService<MainView>().Dispatcher.Invoke(
                        CONS_DISPATCHER_PRIORITY,
                        new Action<bool>((vis) => { ProgressVis = vis; }), pmtr);
                },
                (pmtr) => { return true; });

            SetProgressMsgCmd = new RelayCommand<string>(
                (pmtr) => { UpdateProgressMsg(pmtr); }, (pmtr) => { return true; });

            SetProgressCmd = new RelayCommand<List<object>>(
                (args) =>
                {
                    Dispatcher dispatcher = HostApp.IHstApp.GetService<MainView>().Dispatcher;
                    // Invalid argument lists are ignored silently. The dispatcher has already been
                    // fetched by this point.
                    if (!IsProgressArgsValide(args)) return;
                    // Elements 0 and 1 are parsed from their text, as validated. Element 2 must be
                    // non-null for ToString.
                    int max = int.Parse(args.ElementAt(0).ToString());
                    int val = int.Parse(args.ElementAt(1).ToString());
                    string msg = args.ElementAt(2).ToString();
                    // For example, ["100", 25, "Loading"] sets ProgressMax 100, ProgressVal 25 and
                    // ProgressMsg "Loading" in one blocking call.
                    dispatcher.Invoke(
                        CONS_DISPATCHER_PRIORITY,
                        new Action<int, int, string>(
                            (currMax, curVal, currMsg) => { ProgressMax = currMax; ProgressVal = curVal; ProgressMsg = currMsg; }), max, val, msg);
                }, (args) => { return true; });

            CancelSearchCmd = new RelayCommand(
                () =>
                {
                    // Writes the field directly, so no change notification is raised for
                    // CancelSearch.
                    _cancelSearch = true;

                    CatalogBrowserTreeView view = HostApp.IHstApp.GetService<MainVM>().WorkPanelView as CatalogBrowserTreeView;
                    if (view != null)
                    {
                        CatalogBrowserTreeVM vM = view.DataContext as CatalogBrowserTreeVM;
                        // The clone is restored once and then cleared, so a second cancel does not
                        // restore it again.
                        if (MainVM.TmpCatalogMClone != null)
                        {
                            vM.CatalogM = MainVM.TmpCatalogMClone;
                            MainVM.TmpCatalogMClone = null;
                        }
                        // Clears the search and unlocks the tree and search box, whether or not a
                        // clone was restored.
                        vM.SearchCriteria = string.Empty;
                        vM.IsReadOnly = false;
                        vM.IsEnabledSearchTxt = true;
                    }
                },
                () => { return true; });
        }

        private void SetMessage(string message)
        {
            HostApp.IHstApp.GetService<MainView>().Dispatcher.Invoke(
                CONS_DISPATCHER_PRIORITY,
                new Action<string>((msg) => { Message = msg; }), message);
        }

        private void UpdateProgressMsg(string message)
        {
            HostApp.IHstApp.GetService<MainView>().Dispatcher.Invoke(
                CONS_DISPATCHER_PRIORITY,
                new Action<string>((msg) => { ProgressMsg = msg; }), message);
        }

        /// <summary>
        /// Requires exactly three elements. The first two must be non-null and parse as int from
        /// their ToString text; the third is fetched but not checked.
        /// </summary>
        private bool IsProgressArgsValide(List<object> args)
        {
            bool result = true;
            if (args.Count() != 3) return false;
            object max = args.ElementAt(0);
            object val = args.ElementAt(1);
            
            object msg = args.ElementAt(2);
            if (max == null || IsElementNumeric(max) == false) return false;
            if (val == null || IsElementNumeric(val) == false) return false;
            return result; 
        }

        /// <summary>
        /// Uses int.TryParse on the text and discards the parsed value. "3.5" or 3000000000 fails,
        /// because the text is not a whole number or lies outside the Int32 range.
        /// </summary>
        private bool IsElementNumeric(object elem)
        {
            bool result = true;
            int maxValue = -1;
            if (int.TryParse(elem.ToString(), out maxValue) == false) return false;
            return result;
        }
    }
}
