/*
 * Validates and applies a new name for one sheet in a dialog. SheetToRename must be assigned
 * before PageLoaded runs, because loading copies its current name into SheetName as the starting
 * value. While the user edits, the IDataErrorInfo indexer checks SheetName with the naming
 * validator and keeps IsVerified in step with the result. RenameSheetCommand sends the sheet id
 * and the new name to the element repository under a long-running status. It then flags a refresh
 * and closes the MetroWindow passed as the command parameter. Errors during loading or renaming
 * become a localized notification plus a log entry.
 */
using Autodesk.Revit.DB.Events;
using CommunityToolkit.Mvvm.Input;
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.DocPaneViewModels
{
    public class SheetRenamingViewModel : BasePageViewModel, IDataErrorInfo
    {
        #region Services
        private readonly IProjectService _projectService;
        private readonly IRevitDataProvider _revitDataProvider;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IRevitNamingValidator _revitNamingValidator;
        private readonly IRevitElementRepository _revitElementRepository;
        #endregion

        #region ResourceBinding Properties
        public string SHEETS_MNGR_TEXT_SHEET_NAME { get => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName()); }
        public string SHEETS_MNGR_WATERMARK_PLEASE_FILL_OUT { get => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName()); }
        public string BTN_CANCEL { get => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName()); }
        public string BTN_OK { get => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName()); }
        #endregion

        #region Properties
        private string _sheetName; public string SheetName
        {
            get => _sheetName;
            set
            {
                SetProperty(ref _sheetName, value);
                OnPropertyChanged();
            }
        }

        private SheetPM _sheetToRename; public SheetPM SheetToRename
        {
            get => _sheetToRename;
            set
            {
                SetProperty(ref _sheetToRename, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// No object-level error is reported; validation happens only per property through the
        /// indexer below.
        /// </summary>
        public string Error => string.Empty;

        public string this[string columnName]
        {
            get
            {
                // An invalid SheetName returns the validator's message to the binding and clears
                // IsVerified.
                if (columnName == nameof(SheetName) && !_revitNamingValidator.IsValidRevitName(SheetName, out string error))
                {
                    IsVerified = false;
                    return error;
                }

                // For any other column, or a valid SheetName, IsVerified is recomputed from
                // SheetName alone. Checking another property therefore also refreshes the flag for
                // the name.
                IsVerified = CheckIsVerified();
                return string.Empty;
            }
        }

        public bool CheckIsVerified()
        {
            // The validator's error text is discarded here; only the pass or fail result is used.
            return _revitNamingValidator.IsValidRevitName(SheetName, out string error);
        }
        #endregion

        #region Commands Properties
        public ICommand RenameSheetCommand { get; private set; }
        #endregion

        #region Constructors
        public SheetRenamingViewModel(IProjectService projectService, IRevitDataProvider revitDataProvider, IApplicationSettingsService applicationSettingsService,
            IRevitNamingValidator revitNamingValidator, IRevitElementRepository revitElementRepository) : base()
        {
            SetTitle();
            // The dialog starts verified, before the binding has asked the indexer about SheetName
            // for the first time.
            IsVerified = true;

            _projectService = projectService;
            _revitDataProvider = revitDataProvider;
            _applicationSettingsService = applicationSettingsService;
            _revitNamingValidator = revitNamingValidator;
            _revitElementRepository = revitElementRepository;

            // The parameter is cast to MetroWindow for closing, so it must be that window. If
            // SheetToRename is null, the command returns before that cast and the window stays
            // open.
            RenameSheetCommand = new AsyncRelayCommand<object>(async (obj) =>
            {
                if (SheetToRename is null)
                    return;

                try
                {
                    StatusManager.StartLong(0);
                    LogSrv.Instance.Info("StartRenameLog");

                    // The sheet is identified by its id and renamed to whatever SheetName holds,
                    // even if validation last failed.
                    await _revitElementRepository.RenameSheet(SheetToRename.Id, SheetName);
                    
                    LogSrv.Instance.Info("СompletedRenameLog");
                    // Set only after the rename succeeds, so a failed rename does not request a
                    // refresh.
                    StatusManager.IsNeedRefresh = true;
                }
                catch (Exception ex)
                {
                    ((MetroWindow)obj).Close();
                    string msg = ResourceEmbeddedSrv.Instance.GetResource("SHEETS_MNGR_ERR_WHILE_RENAMING");
                    string error = ExceptionMsg.GetMsg(ex);

                    PageMngr.SetActivePage<NotificationPage>(msg);
                    LogSrv.Instance.Error(error);
                }
                finally
                {
                    // Paired with StartLong above, so the long-running status ends on both success
                    // and failure.
                    StatusManager.StopLong();
                    ((MetroWindow)obj).Close();
                }
            });
        }
        #endregion

        #region Methods
        public override void SetTitle()
        {
            base.SetTitle();
            // The suffix is added to whatever the base sets. For example, a base title "Sheets"
            // becomes "Sheets - " followed by the localized TITLE_RENAMING text.
            Title += " - " + ResourceEmbeddedSrv.Instance.GetResource("TITLE_RENAMING");
        }

        public override void PageLoaded(object obj)
        {
            try
            {
                // Removing the handler first means that running PageLoaded more than once leaves a
                // single subscription after the += in finally.
                _revitDataProvider.OnDocumentChanged -= OnDocumentChanged;

                // A null SheetToRename throws here and is reported through the catch; the handler
                // is still attached again in finally.
                SheetName = SheetToRename.Name;
            }
            catch (Exception ex)
            {
                string msg = ResourceEmbeddedSrv.Instance.GetResource("MSG_AN_UNEXPECTED_ERROR");
                string error = ExceptionMsg.GetMsg(ex);

                PageMngr.SetActivePage<NotificationPage>(msg);
                LogSrv.Instance.Error(error);
            }
            finally
            {
                _revitDataProvider.OnDocumentChanged += OnDocumentChanged;
            }
        }
        #endregion
    }
}
