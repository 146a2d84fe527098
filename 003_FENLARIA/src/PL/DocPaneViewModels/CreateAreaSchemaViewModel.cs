/*
 * Collects a name and description in a dialog and asks the project service to create a new project
 * for the muni type given at construction. Only Name is validated, through the IDataErrorInfo
 * indexer, which consults the naming validator and updates the inherited IsVerified flag.
 * PageLoaded clears both inputs. The create command awaits the project service inside a
 * long-running status and closes the window passed as its parameter whether creation succeeds or
 * fails.
 */
using CommunityToolkit.Mvvm.Input;
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.Helpers;
using FENLARIA.PL.ViewModels;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.DocPaneViewModels
{
    public class CreateAreaSchemaViewModel : BasePageViewModel, IDataErrorInfo
    {
        #region Fields and properties
        private readonly IProjectService _projectService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly Models.MUNI_TYPE _selectedMuniType;
        private readonly IRevitNamingValidator _revitNamingValidator;

        /// <summary>
        /// Each label comes from the embedded resources under the key that GetPropertyName()
        /// returns.
        /// </summary>
        public string BTN_OK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_AREA_SCHEMA_BOX_HEADER_CREATE_NEW_PROJ => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_AREA_SCHEMA_TEXT_WATERMARK_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_AREA_SCHEMA_TEXT_WATERMARK_DESCRIPTION => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
                // A second change notification for Name is raised after SetProperty, whether or
                // not SetProperty saw a new value.
                OnPropertyChanged();
            }
        }
        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                SetProperty(ref _description, value);
                OnPropertyChanged();
            }
        }

        private ICommand _createCommand;
        public ICommand CreateCommand
        {
            get => _createCommand;
            private set => _createCommand = value;
        }

        /// <summary>
        /// No object-level error is reported, so errors appear only per property through the
        /// indexer below.
        /// </summary>
        public string Error => string.Empty;

        public string this[string columnName]
        {
            get
            {
                // Only Name has a rule. A query for any other column, such as Description, falls
                // through to SetVerified, so IsVerified still follows the validity of Name.
                if (columnName == nameof(Name))
                {
                    if (_revitNamingValidator.IsValidRevitName(Name, out string error) == false)
                    {
                        // The validator's message is returned as the binding's error text, and the
                        // flag is cleared at the same time.
                        IsVerified = false;
                        return error ;
                    }
                }
                SetVerified();
                return string.Empty;
            }
        }

        private void SetVerified()
        {
            IsVerified = SetVerified_Predicate();
        }

        private bool SetVerified_Predicate()
        {
            // The message is discarded because only the pass or fail result is needed here.
            return _revitNamingValidator.IsValidRevitName(Name, out _);
        }

        #endregion
        public CreateAreaSchemaViewModel(IProjectService projectService, IApplicationSettingsService applicationSettingsService, Models.MUNI_TYPE selectedMuniType, IRevitNamingValidator revitNamingValidator)
        {
            SetTitle();
            _projectService = projectService;
            _applicationSettingsService = applicationSettingsService;
            _selectedMuniType = selectedMuniType;
            _revitNamingValidator = revitNamingValidator;
            // The command parameter is expected to be the dialog's MetroWindow, which Create
            // closes when it finishes.
            CreateCommand = new AsyncRelayCommand<object>(Create);
        }
        public override void PageLoaded(object obj)
        {
            try
            {
                // Both inputs are reset each time the page loads, so a reopened dialog starts
                // empty.
                Name = string.Empty;
                Description = string.Empty;
            }
            catch (Exception e)
            {
                // Load failures are shown to the user as a generic notification page, and the
                // exception detail goes to the log.
                string message = ResourceEmbeddedSrv.Instance.GetResource("PAGE_CommandError");
                string msg = ExceptionMsg.GetMsg(e);
                PageMngr.SetActivePage<Pages.NotificationPage>(message);
                LogSrv.Instance.Error(msg);
            }
        }

        public override void SetTitle()
        {
            base.SetTitle();
            // The result reads as the base title, then the project submenu label, then the
            // create-area label, separated by " - ".
            Title = Title + $" - " + ResourceEmbeddedSrv.Instance.GetResource("BOX_SubMenu_Project") + $" - " + ResourceEmbeddedSrv.Instance.GetResource("BOX_SubMenu_Project_CreateArea");
        }

        private async Task Create(object obj)
        {
            try
            {
                StatusManager.StartLong(0);
                await _projectService.CreateNewProject(Name, Description, _selectedMuniType);
            }
            catch (Exception e)
            {
                // IsLoading is cleared before the error page is shown. The finally block still
                // calls StopLong afterwards.
                StatusManager.IsLoading = false;
                string message = ResourceEmbeddedSrv.Instance.GetResource("PAGE_CreatingProjectError");
                string msg = ExceptionMsg.GetMsg(e);
                PageMngr.SetActivePage<Pages.NotificationPage>(message);
                LogSrv.Instance.Error(msg);
            }
            finally
            {
                // This runs on success and on failure, so the dialog always closes after an
                // attempt.
                StatusManager.StopLong();
                ((MetroWindow)obj).Close();
            }
        }

    }
}
