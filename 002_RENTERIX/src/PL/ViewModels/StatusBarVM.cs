/*
 * Drives a status bar: message text, progress visibility, progress message, max and value, an
 * indeterminate flag and a cancel-search command. The constructor binds five RelayCommands. Their
 * callbacks fetch MainView through HostApp.IHstApp and set the property on its dispatcher with a
 * blocking Invoke at Background priority, so a caller on another thread waits until the value is
 * set. UpdateProgressBar instead queues all progress values at once on the host dispatcher and
 * does not wait. Hiding progress re-enables the catalog browser's search box. Cancelling a search
 * restores the catalog saved in MainVM.TmpCatalogMClone and resets the search state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using TCADCATCOM.PL.Models;
using RENTERIX.PL.Views;

namespace RENTERIX.PL.ViewModels
{
    public class StatusBarVM : BaseVM
    {
        #region Message Variables
        private string mMessage = string.Empty;
        public string Message { get => mMessage; set { base.SetProperty(ref mMessage, value); OnPropertyChanged(nameof(Message)); } }
        public RelayCommand<string> SetMsgCmd { get; private set; }
        private void RecordMsg(string a)
        {
            MainView view = HostApp.IHstApp.GetService<MainView>();
            Dispatcher appDispatcher = view.Dispatcher;
            // Invoke runs SetMsg on the view's dispatcher thread and returns only after it has
            // run, so Message is set before the command's Execute returns.
            appDispatcher.Invoke(DispatcherPriority.Background, (Action<string>)SetMsg, a);
        }
        private bool SetMsgCanExecute(string a) { return true; }

        private void SetMsg(string a)
        {
            Message = a;
        }

        #endregion


        #region Progress Variables
        private bool mProgressVis = false;
        /// <summary>
        /// fSearchBtn runs on every set, after the notification, but it acts only when the new
        /// value is false.
        /// </summary>
        public bool ProgressVis { get => mProgressVis; set { base.SetProperty(ref mProgressVis, value); OnPropertyChanged(nameof(ProgressVis)); fSearchBtn(); } }
        public RelayCommand<bool> ShowProgressCmd { get; private set; }

        private void fSearchBtn()
        {
            //activate search button when progress is hidden
            if (mProgressVis == false)
            {
                MainVM service = HostApp.IHstApp.GetService<MainVM>();
                BaseView view = service.WorkPanelView;
                // The search box is re-enabled only while the work panel shows the catalog browser
                // tree; any other view is left untouched.
                if (view is CatalogBrowserTreeView)
                {
                    CatalogBrowserTreeVM ctxt = ((CatalogBrowserTreeView)view).DataContext as CatalogBrowserTreeVM;
                    ctxt.IsEnabledSearchTxt = true;
                }
            }
        }
        private void ProgressRecord(bool a)
        {
            MainView view = HostApp.IHstApp.GetService<MainView>();
            Dispatcher appDispatcher = view.Dispatcher;
            appDispatcher.Invoke(DispatcherPriority.Background, (Action<bool>)SetProgress, a);
        }
        private bool ProgressCanExecute(bool a) { return true; }

        private void SetProgress(bool a)
        {
            ProgressVis = a;
        }

        #endregion


        #region Progress Message Variables
        private string mProgressMsg = string.Empty;
        public string ProgressMsg { get => mProgressMsg; set { base.SetProperty(ref mProgressMsg, value); OnPropertyChanged(nameof(ProgressMsg)); } }
        public RelayCommand<string> SetProgressMsgCmd { get; private set; }
        private void RecordProgressMsg(string a)
        {
            MainView view = HostApp.IHstApp.GetService<MainView>();
            Dispatcher appDispatcher = view.Dispatcher;
            appDispatcher.Invoke(DispatcherPriority.Background, (Action<string>)SetProgressMsg, a);
        }
        private bool ProgressMsgCanExecute(string a) { return true; }

        private void SetProgressMsg(string a)
        {
            ProgressMsg = a;
        }

        #endregion


        #region Progress's records Variables
        private double mProgressMax = 100;
        public double ProgressMax { get => mProgressMax; set { base.SetProperty(ref mProgressMax, value); OnPropertyChanged(nameof(ProgressMax)); } }
        private double mProgressVal = 0;
        public double ProgressVal { get => mProgressVal; set { base.SetProperty(ref mProgressVal, value); OnPropertyChanged(nameof(ProgressVal)); } }
        public RelayCommand<List<Object>> SetProgressCmd { get; private set; }

        /// <summary>
        /// Expects exactly [max, val, msg]. If the list fails CheckIsNumaric, it returns without
        /// touching the bar. The first two items are parsed from their text, as validated.
        /// </summary>
        private void RecordProgress(List<Object> args)
        {
            MainView view = HostApp.IHstApp.GetService<MainView>();
            Dispatcher appDispatcher = view.Dispatcher;
            // For example, [100, 40, "Loading"] passes and sets max 100, value 40 and message
            // "Loading"; ["100", "4.5", "x"] is dropped because "4.5" is not an int.
            if (!CheckIsNumaric(args)) { return; }
            int max = int.Parse(args.ElementAt(0).ToString());
            int val = int.Parse(args.ElementAt(1).ToString());
            string msg = args.ElementAt(2).ToString();
            // The first extra argument goes in as arg and the rest as the params array, so
            // SetProgressVal receives max, val and msg in that order.
            appDispatcher.Invoke(DispatcherPriority.Background, (Action<int, int, string>)SetProgressVal, max, new object[] { val, msg });
        }
        private bool ProgressCanExecute(List<Object> args) { return true; }

        private void SetProgressVal(int max, int val, string msg)
        {
            ProgressMax = max;
            ProgressVal = val;
            ProgressMsg = msg;
        }

        private bool CheckIsNumaric(List<Object> args)
        {
            bool rslt = true;
            //check list total count
            if (!(args.Count() == 3)) { return false; }

            //check first two arguments are numeric type
            Object x = args.ElementAt(0);
            Object y = args.ElementAt(1);
            Object z = args.ElementAt(2);

            // A null item is rejected here, before the single-item overload calls ToString on it.
            if (x == null || !CheckIsNumaric(x)) { return false; }
            if (y == null || !CheckIsNumaric(y)) { return false; }


            return rslt;
        }

        /// <summary>
        /// Check if an item is numeric
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private bool CheckIsNumaric(Object x)
        {
            bool rslt = true;
            int temp = -1;

            // Only whole numbers within int range pass; "12.5", empty text or a value beyond
            // int.MaxValue fail.
            if (!int.TryParse(x.ToString(), out temp)) { return false; }
            return rslt;
        }
        #endregion


        #region Cancel Search Variables
        private bool mCancelSearch=false;
        public bool CancelSearch { get => mCancelSearch; set { base.SetProperty(ref mCancelSearch, value); OnPropertyChanged(nameof(CancelSearch)); } }
        public RelayCommand CancelSearchCmd { get; private set; }
        private void CancelSearchCallBack()
        {
            // The backing field is written directly, so no change notification for CancelSearch is
            // raised here.
            mCancelSearch = true;
            MainVM service = HostApp.IHstApp.GetService<MainVM>();
            BaseView view = service.WorkPanelView;
            if (view is CatalogBrowserTreeView)
            {
                CatalogBrowserTreeVM ctxt = ((CatalogBrowserTreeView)view).DataContext as CatalogBrowserTreeVM;
                // The saved pre-search catalog is put back once and then cleared, so a second
                // cancel keeps the current catalog.
                if (MainVM.TmpCatalogMClone != null)
                {
                    ctxt.CatalogM = MainVM.TmpCatalogMClone;
                    MainVM.TmpCatalogMClone = null;
                }
                // Clearing the criteria and lifting read-only and the search-box lock return the
                // tree to its idle, editable state.
                ctxt.SearchCriteria = String.Empty;
                ctxt.IsReadOnly = false;
                ctxt.IsEnabledSearchTxt = true;

            }

        }
        private bool CancelSearchCanExecute() { return true; }

        #endregion
        #region Progress Bar Variables
        private bool mProgressIsInterminet = true;
        /// <summary>
        /// Raises a change notification, as the other progress properties do.
        /// </summary>
        public bool ProgressIsInterminet { get => mProgressIsInterminet; set { base.SetProperty(ref mProgressIsInterminet, value); OnPropertyChanged(nameof(ProgressIsInterminet)); } }

        public void UpdateProgressBar(string msg, bool show, bool progressIsCanceled = false, bool isInterminet = true,
                                                       double max = 0.0, double val = 0.0)
        {
            // BeginInvoke queues the update and returns at once; all five values are then set
            // together in one dispatcher pass.
            HostApp.HostVM.HostDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                ProgressVis = show;
                // A null message is shown as empty text.
                ProgressMsg = msg is null ? "" : msg;
                ProgressIsInterminet = isInterminet;
                // With the defaults, max and value are both 0.0 and isInterminet is true, so a
                // call with only msg and show gives an indeterminate bar.
                ProgressMax = max;
                ProgressVal = val;
            }));
        }
        #endregion



        public StatusBarVM()
        {
            BindCmd();
        }

        /// <summary>
        /// ShowProgressCmd and SetProgressCmd both use ProgressCanExecute; overload resolution
        /// picks the bool or the List&lt;Object&gt; version from the command's type. Every
        /// CanExecute handler returns true, so all five commands are always enabled.
        /// </summary>
        private void BindCmd()
        {
            SetMsgCmd = new RelayCommand<string>(RecordMsg, SetMsgCanExecute);
            ShowProgressCmd = new RelayCommand<bool>(ProgressRecord, ProgressCanExecute);
            SetProgressMsgCmd = new RelayCommand<string>(RecordProgressMsg, ProgressMsgCanExecute);
            SetProgressCmd = new RelayCommand<List<Object>>(RecordProgress, ProgressCanExecute);
            CancelSearchCmd = new RelayCommand(CancelSearchCallBack, CancelSearchCanExecute);
        }

    }
}
