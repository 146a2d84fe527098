/*
 * Holds observable status state for the UI: a message with its severity, busy and loading flags,
 * and progress counters. Info, Warning and Error set the message and restart a 20-second timer
 * whose Elapsed handler restores the localized "Ready" info message. Document switch and open
 * events from the Revit data provider also reset the status to Ready. Long operations follow a
 * sequence: StartLong sets the maximum and flags, UpdateProgress is called once per step, and
 * StopLong clears the counters.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Models.Enums;
using FENLARIA.SL;

namespace FENLARIA.PL.Helpers
{
    /// <summary>
    /// Manager for status messages and progress
    /// </summary>
    public class StatusManager : ObservableObject
    {
        #region Fields and properties

        private readonly IRevitDataProvider _revitDataProvider;
        /// <summary>
        /// Null when no message countdown is pending; only RestartTimer creates it and only
        /// KillTimer clears it.
        /// </summary>
        private System.Timers.Timer _timer;
        private string _message = SD.STATUS_MANAGER_MSG_READY;
        private TextDirectionEnum _textDirection;
        private bool _isLoading;
        private bool _isService;
        private bool _isBusy;
        private bool _isShowProgress;
        private bool _isNeedRefresh;
        private Status _status;
        private int _progressMin;
        /// <summary>
        /// Starts at 100 but is overwritten by every StartLong and reset to 0 by StopLong.
        /// </summary>
        private int _progressMax = 100;
        private int _progressValue;
        private string _progressMessage = "0%";
        /// <summary>
        /// The direction of text in Status Manager. Can be LTR or RTL.
        /// </summary>
        public TextDirectionEnum TextDirection { get => _textDirection; set { SetProperty(ref _textDirection, value); OnPropertyChanged(nameof(TextDirection)); } }
        /// <summary>
        /// Flag notifying the beginning of loading.
        /// </summary>
        public bool IsLoading { get => _isLoading; set { SetProperty(ref _isLoading, value); OnPropertyChanged(nameof(IsLoading)); } }

        public bool IsService { get => _isService; set { SetProperty(ref _isService, value); OnPropertyChanged(nameof(IsService)); } }

        public bool IsBusy { get => _isBusy; set { SetProperty(ref _isBusy, value); OnPropertyChanged(nameof(IsBusy)); } }
        public bool IsShowProgress { get => _isShowProgress; set { SetProperty(ref _isShowProgress, value); OnPropertyChanged(nameof(IsShowProgress)); } }
        public bool IsNeedRefresh { get => _isNeedRefresh; set { SetProperty(ref _isNeedRefresh, value); OnPropertyChanged(nameof(IsNeedRefresh)); } }
        public Status Status { get => _status; set { SetProperty(ref _status, value); OnPropertyChanged(nameof(Status)); } }
        public string Message { get => _message; set { SetProperty(ref _message, value); OnPropertyChanged(nameof(Message)); } }
        public int ProgressMin { get => _progressMin; set { SetProperty(ref _progressMin, value); OnPropertyChanged(nameof(ProgressMin)); } }
        public int ProgressMax { get => _progressMax; set { SetProperty(ref _progressMax, value); OnPropertyChanged(nameof(ProgressMax)); } }
        public int ProgressValue { get => _progressValue; set { SetProperty(ref _progressValue, value); OnPropertyChanged(nameof(ProgressValue)); } }
        public string ProgressMessage { get => _progressMessage; set { SetProperty(ref _progressMessage, value); OnPropertyChanged(nameof(ProgressMessage)); } }
        #endregion

        public StatusManager()
        {
            // The provider is resolved from the host's service container, and both document events
            // share one handler.
            _revitDataProvider = HostApp.GetSrv<IRevitDataProvider>();
            _revitDataProvider.OnDocumentSwitched += _revitDataProvider_OnDocumentChanged;
            _revitDataProvider.OnDocumentOpened += _revitDataProvider_OnDocumentChanged;
        }

        /// <summary>
        /// Any document switch or open replaces the current message with the localized Ready text
        /// and starts a fresh timer.
        /// </summary>
        private void _revitDataProvider_OnDocumentChanged(object? sender, EventArgs e)
        {
            Info(ResourceEmbeddedSrv.Instance.GetResource("Ready"));
        }

        #region  Public Methods
        public void Info(string message)
        {
            Message = message;
            Status = Status.INFO;
            RestartTimer();
        }
        public void Warning(string message)
        {
            Message = message;
            Status = Status.WARNING;
            RestartTimer();
        }
        public void Error(string message)
        {
            Message = message;
            Status = Status.ERROR;
            RestartTimer();
        }
        public void UpdateProgress()
        {
            // The counter advances even when ProgressMax is 0, but the message text is left
            // unchanged in that case.
            ProgressValue += 1;

            if (ProgressMax == 0)
                return;

            // Example: ProgressMax 200 after 50 calls gives 50/200*100 = 25, formatted with "F" as
            // "25.00%" using the current culture's decimal separator.
            var progress = (((double)ProgressValue / ProgressMax) * 100).ToString("F") + "%";
            ProgressMessage = progress;
        }
        /// <summary>
        /// ProgressValue is not reset here, so StopLong must run between operations or the count
        /// continues from the previous value.
        /// </summary>
        public void StartLong(int maxValue = 0, bool isShowProgress = false)
        {
            ProgressMax = maxValue;
            IsShowProgress = isShowProgress;
            IsLoading = true;
            IsBusy = true;
        }
        public void StopLong()
        {
            IsBusy = false;
            IsLoading = false;
            IsShowProgress = false;
            ProgressMessage = "0%";
            ProgressMax = 0;
            ProgressValue = 0;
        }
        #endregion

        private void RestartTimer()
        {
            // Disposing the previous timer first means a new message always gets the full 20
            // seconds, and only one countdown is ever pending.
            KillTimer();

            _timer = new System.Timers.Timer(20000);
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }
        private void KillTimer()
        {
            // The check is needed because Info can run before any timer exists, and the Elapsed
            // handler disposes the timer itself.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }
        /// <summary>
        /// A System.Timers.Timer without a SynchronizingObject raises Elapsed on a thread-pool
        /// thread, so these property changes are raised off the UI thread.
        /// </summary>
        private void _timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            Message = ResourceEmbeddedSrv.Instance.GetResource("Ready");
            Status = Status.INFO;
            KillTimer();
        }
    }
}
