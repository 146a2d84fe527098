/*
 * Adds a building, with a name and a number, to the active project's data and saves the project.
 * PageLoaded pre-fills the first free "NewBuilding{i}" name and the first free number. The
 * IDataErrorInfo indexer checks each field in turn: the field must not be blank, and the name must
 * be unique; the number must parse as an int and be unique. A failing check clears IsVerified, and
 * a passing query recomputes the flag over both fields. The start command appends the building,
 * saves, and closes the window given as its parameter. The close command only closes the window.
 */
using CommunityToolkit.Mvvm.Input;
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Models;
using FENLARIA.PL.ViewModels;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.DocPaneViewModels
{
	public class CreateBuildingViewModel : BasePageViewModel, IDataErrorInfo
	{
		#region Fields
		private readonly IProjectService _projectService;
		private readonly IDataService _dataService;
		private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IRevitDataProvider _revitDataProvider;
        private readonly IRevitNamingValidator _revitNamingValidator;
		#endregion

		#region Properties
		/// <summary>
		/// Each label comes from the embedded resources under the key that GetPropertyName()
		/// returns.
		/// </summary>
		public string CREATE_BUILD_TEXT_CREATE_BUILD => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_BUILD_TEXT_EDIT_BUILD => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_BUILD_TEXT_BUILD_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string CREATE_BUILD_TEXT_BUILD_NUM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string WATERMARK_PLEASE_FILL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_CLOSE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
        public string BTN_SAVE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

        private string _buildingName = "";
		public string BuildingName
		{
			get => _buildingName;
			set
			{
				SetProperty(ref _buildingName, value);
				OnPropertyChanged();
			}
		}

		private string _buildingNumber = "";
		public string BuildingNumber
		{
			get => _buildingNumber;
			set
			{
				SetProperty(ref _buildingNumber, value);
				OnPropertyChanged();
			}
		}

        /// <summary>
        /// No object-level error is reported, so errors appear only per field through the indexer.
        /// </summary>
        public string Error => string.Empty;

        public string this[string columnName]
		{
			get
			{
				// The checks run in order and the first failure wins, so a blank name reports the
				// empty-field message before any duplicate check.
				if (columnName == nameof(BuildingName))
				{
					if (string.IsNullOrWhiteSpace(BuildingName))
					{
						IsVerified = false;
						return ResourceEmbeddedSrv.Instance.GetResource("VALIDATION_EmtyField");
					}
					else if (_projectService.ActiveProject.Data.Buildings.Any(x => x.Name == BuildingName))
					{
						IsVerified = false;
						return ResourceEmbeddedSrv.Instance.GetResource("PAGE_VALIDATION_ExistingBuildName");
					}
				}
				// A number such as "12a" fails the int parse and gets the numbers-only message,
				// even though it is not blank.
				if (columnName == nameof(BuildingNumber))
				{
					if (string.IsNullOrWhiteSpace(BuildingNumber))
					{
						IsVerified = false;
                        return ResourceEmbeddedSrv.Instance.GetResource("VALIDATION_EmtyField");
					}
					else if (int.TryParse(BuildingNumber, out int val) == false)
					{
						IsVerified = false;
						return ResourceEmbeddedSrv.Instance.GetResource("PAGE_VALIDATION_OnlyNumsParceble");
					}
					else if (_projectService.ActiveProject.Data.Buildings.Any(x => x.Number == BuildingNumber))
					{
						// Uniqueness compares the stored strings, so "07" is not a duplicate of an
						// existing "7", even though both parse to 7.
						IsVerified = false;
						return ResourceEmbeddedSrv.Instance.GetResource("PAGE_VALIDATION_ExistingBuildNumber");
					}
				}

				// Returning null tells the binding there is no error for this column. SetVerified
				// then re-evaluates both fields, so a valid name cannot mark the form verified
				// while the number is still bad.
				SetVerified();
				return null;
			}
		}
		private void SetVerified()
		{
            // These are the same conditions as the indexer, combined for both fields, so
            // IsVerified is true only when every check passes.
            IsVerified = !string.IsNullOrWhiteSpace(BuildingName)
                && !_projectService.ActiveProject.Data.Buildings.Any(x => x.Name == BuildingName)
                && !string.IsNullOrWhiteSpace(BuildingNumber)
                && int.TryParse(BuildingNumber, out int val)
                && !_projectService.ActiveProject.Data.Buildings.Any(x => x.Number == BuildingNumber);
        }

		public ICommand StartCommand
		{
			get => _startCommand;
			private set => _startCommand = value;
		}
		public ICommand AddBuildingCommand
		{
			get => _addBuildingCommand;
			private set => _addBuildingCommand = value;
		}

		public ICommand RemoveBuildingCommand
		{
			get => _removeBuildingCommand;
			private set => _removeBuildingCommand = value;
		}
		public ICommand CloseCommand
		{
			get => _closeCommand;
			private set => _closeCommand = value;
		}
        #endregion
        private ICommand _startCommand;
		private ICommand _addBuildingCommand;
		private ICommand _removeBuildingCommand;
		private ICommand _closeCommand;
        public CreateBuildingViewModel(IProjectService projectService, IDataService dataService, IApplicationSettingsService applicationSettingsService, IRevitDataProvider revitDataProvider, IRevitNamingValidator revitNamingValidator)
        {
			_projectService = projectService;
			_dataService = dataService;
            _applicationSettingsService = applicationSettingsService;
            _revitDataProvider = revitDataProvider;
            _revitNamingValidator = revitNamingValidator;
            // Only the start and close commands are created here.
            StartCommand = new RelayCommand<object>(Start);
            CloseCommand = new RelayCommand<object>(Close);
            SetTitle();
		}

        public override void SetTitle()
        {
            base.SetTitle();
            // The title is the base title followed by the edit-buildings label.
            Title = Title + $" - " + ResourceEmbeddedSrv.Instance.GetResource("BOX_SubMenu_Project_EditBuildings");
        }

		public override void PageLoaded(object obj = null)
		{
            var buildingName = string.Empty;
            bool exitLoop = false;
            int i = 1;

            // Tries NewBuilding1, NewBuilding2 and so on. If NewBuilding1 and NewBuilding2 exist,
            // the loop stops at i = 3 and proposes "NewBuilding3". Because the building list is
            // finite, a free name is always found.
            while (!exitLoop)
            {
                buildingName = $"NewBuilding{i}";
                if (_projectService.ActiveProject.Data.Buildings.Any(x => x.Name == buildingName))
                {
                    i++;
                }
                else
                {
                    exitLoop = true;
                }
            }

			BuildingName = buildingName;

            exitLoop = false;
            var buildingNumber = 1;
            // Takes the lowest positive integer not already used as a number. For existing numbers
            // "1", "2" and "4", this proposes "3".
            while (!exitLoop)
            {
                if (_projectService.ActiveProject.Data.Buildings.Any(x => x.Number == buildingNumber.ToString()))
                {
                    buildingNumber++;
                }
                else
                {
                    exitLoop = true;
                }
            }

			BuildingNumber = buildingNumber.ToString();
        }

		private async void Start(object obj)
        {
			try
			{
				LogSrv.Instance.Info($"Popup: [ Start create building ]");

                // Each building gets a fresh GUID string as its Id. Name and Number are taken as
                // they stand, which assumes the validation above already passed.
                BuildingPM newBuilding = new BuildingPM()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = BuildingName,
                    Number = BuildingNumber
                };

                // The building is added to the in-memory list first so that the save call includes
                // it.
                _projectService.ActiveProject.Data.Buildings.Add(newBuilding);

                await _projectService.SaveProjectData(_projectService.ActiveProject);

				LogSrv.Instance.Info("Popup: [ Stop create building ]");
                ((MetroWindow)obj).Close();
            }
			catch (Exception e)
			{
				((MetroWindow)obj).Close();
				// On failure the dialog is closed, a generic notification page is shown, and the
				// exception detail is logged.
				string message = ResourceEmbeddedSrv.Instance.GetResource("PAGE_CreatingBuildingError");
				string msg = ExceptionMsg.GetMsg(e);
				PageMngr.SetActivePage<Pages.NotificationPage>(message);
				LogSrv.Instance.Error(msg);
			}
        }

        private void Close(object obj)
        {
            // Any parameter that is not a Window is ignored, so the command does nothing in that
            // case.
            if (obj is Window win)
            {
                win.Close();
            }
        }

    }
}
