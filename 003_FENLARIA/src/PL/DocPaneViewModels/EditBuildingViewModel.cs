/*
 * Edits the name and number of one building in the active project and passes the changes to that
 * building's area plans. When the page loads, the bound Building's values are copied into two
 * editable properties. These are checked through IDataErrorInfo against the project's other
 * buildings, which keeps IsVerified up to date. Saving writes the values back to Building and
 * saves the project data inside one transaction group. It then updates and saves each child area
 * plan, and closes the window passed as the command parameter.
 */
using CommunityToolkit.Mvvm.ComponentModel;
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
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.PL.Extensions;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.DocPaneViewModels
{
	public class EditBuildingViewModel : BasePageViewModel, IDataErrorInfo
	{
		private readonly IProjectService _projectService;
		private readonly IDataService _dataService;
		private readonly IApplicationSettingsService _applicationSettingsService;
		private readonly IRevitDataProvider _revitDataProvider;
		private readonly IRevitNamingValidator _revitNamingValidator;

		/// <summary>
		/// Each label returns the embedded resource text keyed by GetPropertyName().
		/// </summary>
		public string CREATE_BUILD_TEXT_EDIT_BUILD => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
		public string CREATE_BUILD_TEXT_BUILD_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
		public string WATERMARK_PLEASE_FILL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
		public string CREATE_BUILD_TEXT_BUILD_NUM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
		public string BTN_CLOSE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
		public string BTN_SAVE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

		private BuildingPM _Building;
		public BuildingPM Building
		{
			get => _Building;
			set { SetProperty(ref _Building, value); OnPropertyChanged(nameof(Building)); }
		}


		private string _BuildingName;
		public string BuildingName
		{
			get => _BuildingName;
			set { SetProperty(ref _BuildingName, value); OnPropertyChanged(nameof(BuildingName)); }
		}

		private string _BuildingNumber;
		public string BuildingNumber
		{
			get => _BuildingNumber;
			set { SetProperty(ref _BuildingNumber, value); OnPropertyChanged(nameof(BuildingNumber)); }
		}

		public string Error => string.Empty;

		/// <summary>
		/// Building must be set before the indexer runs, because the duplicate checks read
		/// Building.Id. Other buildings are filtered by Id so that the building keeping its own
		/// name or number is not reported as a duplicate.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case nameof(BuildingName):
						if (string.IsNullOrWhiteSpace(BuildingName))
						{
							// Any failing rule sets IsVerified to false at once and returns the
							// resource message for that rule.
							IsVerified = false;
							return ResourceEmbeddedSrv.Instance.GetResource("ErrorField");
						}
						else if (_projectService.ActiveProject.Data.Buildings.Where(a => a.Id != Building.Id).Any(a => a.Name == BuildingName))
						{
							IsVerified = false;
							return ResourceEmbeddedSrv.Instance.GetResource("ErrorName");
						}
						break;
					case nameof(BuildingNumber):
						if (string.IsNullOrWhiteSpace(BuildingNumber))
						{
							IsVerified = false;
							return ResourceEmbeddedSrv.Instance.GetResource("ErrorField");
						}
						else if (!int.TryParse(BuildingNumber, out int number))
						{
							IsVerified = false;
							return ResourceEmbeddedSrv.Instance.GetResource("ErrorEntered");
						}
						else if (_projectService.ActiveProject.Data.Buildings.Where(a => a.Id != Building.Id).Any(a => a.Number == BuildingNumber))
						{
							IsVerified = false;
							return ResourceEmbeddedSrv.Instance.GetResource("ErrorNumber");
						}
						break;

					default:
						break;
				}
				// Reached only when the requested column passes. Both fields are rechecked here,
				// so fixing one field does not mark the form verified while the other still fails.
				CheckAccess();
				return string.Empty;
			}
		}
		/// <summary>
		/// Repeats the indexer's rules for both fields without producing messages and sets
		/// IsVerified only when both pass.
		/// </summary>
		private void CheckAccess()
		{
			var flagBuildName = !string.IsNullOrWhiteSpace(BuildingName) && !(_projectService.ActiveProject.Data.Buildings.Where(a => a.Id != Building.Id).Any(a => a.Name == BuildingName));
			var flagBuildNumber = !string.IsNullOrWhiteSpace(BuildingNumber) && int.TryParse(BuildingNumber, out int number) && !(_projectService.ActiveProject.Data.Buildings.Where(a => a.Id != Building.Id).Any(a => a.Number == BuildingNumber));
			IsVerified = flagBuildName && flagBuildNumber;
		}


		public ICommand StartCommand { get; private set; }
		public ICommand AddBuildingCommand { get; private set; }
		public ICommand RemoveBuildingCommand { get; private set; }
		public ICommand CloseCommand { get; private set; }

		public EditBuildingViewModel(
			IProjectService projectService,
			IDataService dataService,
			IApplicationSettingsService applicationSettingsService,
			IRevitDataProvider revitDataProvider,
			IRevitNamingValidator revitNamingValidator)
		{
			_projectService = projectService;
			_dataService = dataService;
			_applicationSettingsService = applicationSettingsService;
			_revitDataProvider = revitDataProvider;
			_revitNamingValidator = revitNamingValidator;

			StartCommand = new RelayCommand<object>(StartCalc);
			CloseCommand = new RelayCommand<object>(Close);

			// The title is the base title plus " — " and the CreateArea resource text.
			SetTitle();
		}

		public override void SetTitle()
		{
			base.SetTitle();
			Title = Title + " — " + ResourceEmbeddedSrv.Instance.GetResource("CreateArea");
		}

		public override void PageLoaded(object obj = null)
		{			
			// If Building is null, both fields become null and fail validation as empty.
			BuildingName = Building?.Name;
			BuildingNumber = Building?.Number;
		}

		/// <summary>
		/// Expects obj to be the MetroWindow hosting the page, because both the catch and finally
		/// blocks cast it and close it.
		/// </summary>
		private async void StartCalc(object obj)
		{
			try
			{
				LogSrv.Instance.Info("StartCalc");

				StatusManager.StartLong();
				// The values are assigned before the transaction group so that SaveProjectData
				// stores the new name and number.
				Building.Name = BuildingName;
				Building.Number = BuildingNumber;
				await new TransactionHelper().UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("CreateAreaTitleOne"), async () =>
				{
					await _projectService.SaveProjectData(_projectService.ActiveProject);
					foreach (var build in Building.Children)
					{
						if (build is BaseAreaPlanPM areaPlan)
						{
							// Jerusalem plans receive the building name. The three other listed
							// plan types receive the number. Any other BaseAreaPlanPM is saved
							// without changes.
							if (areaPlan is CommonAreaPlanPM common)
								common.Data.BuildingNum = BuildingNumber;
							else if (areaPlan is Common2AreaPlanPM common2)
								common2.Data.BuildingNum = BuildingNumber;
							else if (areaPlan is JerusalemAreaPlanPM j)
								j.Data.BuildingName = BuildingName;
							else if (areaPlan is TelAvivAreaPlanPM ta)
								ta.Data.BuildingNum = BuildingNumber;

							await _projectService.SaveAreaPlanData(areaPlan);
						}
					}
				});

				LogSrv.Instance.Info("StartCalc Вышли из метода");
			}
			catch (Exception exc)
			{
				// Clears the loading flag, closes the window and shows the CalcError message on a
				// NotificationPage. The full exception text goes to the log.
				StatusManager.IsLoading = false;
				((MetroWindow)obj).Close();
				var msg = ResourceEmbeddedSrv.Instance.GetResource("MsgCalcError");
				var excMsg = ExceptionMsg.GetMsg(exc);
				PageMngr.SetActivePage<NotificationPage>(msg);
				LogSrv.Instance.Error(excMsg);
			}
			finally
			{
				// Runs on success and on failure, so the long-running status always ends.
				StatusManager.StopLong();
				((MetroWindow)obj).Close();
			}
		}

		private void Close(object obj)
		{
			// Does nothing when the parameter is not a Window.
			if (!(obj is Window window))
				return;
			window.Close();
		}
	}
}
