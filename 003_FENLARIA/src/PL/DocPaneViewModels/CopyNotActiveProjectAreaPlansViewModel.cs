/*
 * Lets the user pick area plans from projects other than the active one and copy them into the
 * current building. On page load it sets the title, loads every other project as a selectable
 * schema, loads area plans across projects, and disables plans whose level already has an area
 * plan in Building. The grid's list is rebuilt from AreaPlans, filtered by the selected schema.
 * The copy command copies the checked plans in one transaction group, tags each copy with the
 * building, saves and refreshes it, then closes the dialog window. SetIsEnabled reads
 * Building.Children, so Building must be assigned before the page loads.
 */
using Autodesk.Revit.UI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;
using Path = System.IO.Path;

namespace FENLARIA.PL.DocPaneViewModels;

public class CopyNotActiveProjectAreaPlansViewModel : BasePageViewModel
{
    private readonly IApplicationSettingsService _applicationSettingsService;
    private readonly IProjectService _projectService;
    private readonly IViewsManager _viewsManager;

    public CopyNotActiveProjectAreaPlansViewModel(IProjectService projectService, IViewsManager viewsManager, IApplicationSettingsService applicationSettingsService)
    {
        _applicationSettingsService = applicationSettingsService;
        _projectService = projectService;
        _viewsManager = viewsManager;

        // The command parameter is the dialog window; CopyAreaPlans ignores any other value.
        CopyCommand = new AsyncRelayCommand<object>(CopyAreaPlans);
    }

    public override async Task PageLoadedAsync(object obj = null)
    {
        // The title is set first; the load is awaited, so PageLoadedAsync finishes only after the
        // plans and their enabled flags are ready.
        SetTitle();
        await LoadAreaSchemas();
    }

    #region localisation

    /// <summary>
    /// Each string is fetched from the embedded resources with the key returned by
    /// GetPropertyName().
    /// </summary>
    public string BTN_OK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string COPY_NOT_ACTIVE_PROJ_ARAE_PLANS_DATAGRID_HEADER_IS_SELECTED => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string COPY_NOT_ACTIVE_PROJ_ARAE_PLANS_DATAGRID_HEADER_LVL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string COPY_NOT_ACTIVE_PROJ_ARAE_PLANS_DATAGRID_HEADER_ELEVATION => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string AREA_PLAN_COPY_TEXT_AREA_SCHEMA => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    #endregion

    #region props

    private ObservableCollection<ProjectPM> _areaPlanSchemas = new();

    /// <summary>
    /// Holds every project except the active one and is filled by LoadAreaSchemas.
    /// </summary>
    public ObservableCollection<ProjectPM> AreaSchemas
    {
        get => _areaPlanSchemas;
        set
        {
            SetProperty(ref _areaPlanSchemas, value);
            OnPropertyChanged(nameof(AreaSchemas));
        }
    }
    private ProjectPM _selectedAreaSchema;

    public ProjectPM SelectedAreaSchema
    {
        get => _selectedAreaSchema;
        set
        {
            SetProperty(ref _selectedAreaSchema, value);
            OnPropertyChanged(nameof(SelectedAreaSchema));
            // A selection change must raise DisplayedAreaPlans, because that list is computed and
            // has no backing field.
            OnPropertyChanged(nameof(DisplayedAreaPlans)); // Filtered
            OnPropertyChanged(nameof(IsDisplayedPlansInit));
        }
    }

    private ObservableCollection<BaseAreaPlanPM> _areaPlans = new();

    public ObservableCollection<BaseAreaPlanPM> AreaPlans
    {
        get => _areaPlans;
        set
        {
            SetProperty(ref _areaPlans, value);
            OnPropertyChanged(nameof(AreaPlans));
            OnPropertyChanged(nameof(DisplayedAreaPlans)); // Filtered
        }
    }

    /// <summary>
    /// Builds a new collection on every read, keeping plans whose Parent.Id equals
    /// SelectedAreaSchema.Id. It needs SelectedAreaSchema to be non-null whenever AreaPlans has
    /// items. The items are the same objects as in AreaPlans, so checking a row here changes the
    /// item in AreaPlans.
    /// </summary>
    public ObservableCollection<BaseAreaPlanPM> DisplayedAreaPlans => new(AreaPlans.Where(a =>
        a.Parent.Id == SelectedAreaSchema.Id
    ));

    private BuildingPM _building;

    /// <summary>
    /// Activity block
    /// </summary>
    public BuildingPM Building
    {
        get => _building;
        set
        {
            SetProperty(ref _building, value);
            OnPropertyChanged(nameof(Building));
        }
    }
    private bool _isDisplayedPlansInit;

    /// <summary>
    /// Busy flag for the grid, set to true for the whole of a load or copy.
    /// </summary>
    public bool IsDisplayedPlansInit
    {
        get => _isDisplayedPlansInit;
        set
        {
            SetProperty(ref _isDisplayedPlansInit, value);
            OnPropertyChanged(nameof(IsDisplayedPlansInit));
        }
    }

    #endregion

    #region opers

    public override void SetTitle()
    {
        base.SetTitle();
        Title += $" - {ResourceEmbeddedSrv.Instance.GetResource("TXT_AREA_PLANS")}";
    }

    public ICommand CopyCommand { get; private set; }

    #region copy

    private async Task CopyAreaPlans(object obj)
    {
        // This check sits outside the try block, so a wrong parameter leaves the window open.
        if (obj is not BaseDialogWindow w)
            return;

        try
        {
            #region validate

            // Reads all of AreaPlans, not only the displayed rows, so checked plans under other
            // schemas are copied too. Disabled rows are skipped even if they are checked.
            List<BaseAreaPlanPM> selectedPlans = AreaPlans
                .Where(x => x.IsEnabled)
                .Where(x => x.IsChecked)
                .ToList();

            // Returning here still runs the finally block, so the window closes even when nothing
            // is copied.
            if (selectedPlans.Count == 0)
                return;

            #endregion

            StatusManager.StartLong();
            IsDisplayedPlansInit = true;

            // The copy and every save run inside one named transaction group.
            await new TransactionHelper().UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("TRANS_COPY_AREA_PLANS"),
               async () =>
               {
                   List<BaseAreaPlanPM> copiedAreaPlans = await _projectService.CopyAreaPlanFromAnotherProjects(selectedPlans);

                   // A null result means no valid plans; the error dialog is shown, and the window
                   // is then closed by the finally block.
                   if (copiedAreaPlans != null)
                   {

                       // Each plan subtype stores the building in its own Data. The Jerusalem type
                       // takes the building name, while the others take the building number; all
                       // of them take the building Id.
                       foreach (BaseAreaPlanPM item in copiedAreaPlans) // Set currents building to all copied area plans
                       {
                           if (item is CommonAreaPlanPM c)
                           {
                               c.Data.BuildingNum = Building.Number;
                               c.Data.BuildingId = Building.Id;
                           }
                           else if (item is Common2AreaPlanPM c2)
                           {
                               c2.Data.BuildingNum = Building.Number;
                               c2.Data.BuildingId = Building.Id;
                           }
                           else if (item is JerusalemAreaPlanPM j)
                           {
                               j.Data.BuildingName = Building.Name;
                               j.Data.BuildingId = Building.Id;
                           }
                           else if (item is TelAvivAreaPlanPM t)
                           {
                               t.Data.BuildingNum = Building.Number;
                               t.Data.BuildingId = Building.Id;
                           }

                           // Appends a space and the building name; for example, "Floor 1" with
                           // building "A" becomes "Floor 1 A".
                           item.FloorName += ' ' + Building.Name;

                           // The data is saved before the item is refreshed, so the refresh reads
                           // the stored values.
                           await _projectService.SaveAreaPlanData(item);
                           await item.RefreshItemAsync(); // Update in fron end
                       }
                   }
                   else
                   {
                       IsDisplayedPlansInit = false;
                       await w.ShowNegativeMessageAsync(
                           ResourceEmbeddedSrv.Instance.GetResource("TXT_VALIDATION_ERROR"),
                           ResourceEmbeddedSrv.Instance.GetResource("TXT_NO_VALID_AREA_PLANS"));
                   }
               });

            // Rows are unchecked only after the transaction group has completed without throwing.
            foreach (var row in selectedPlans) // UI update
            {
                row.IsChecked = false;
            }
        }
        catch (Exception ex)
        {
            // Clears the loading state, shows the notification page and logs the detailed
            // exception text.
            StatusManager.IsLoading = false;
            string msg = ResourceEmbeddedSrv.Instance.GetResource("NOTIF_OBJ_CREATE_ERROR");
            string exMsg = ExceptionMsg.GetMsg(ex);
            PageMngr.SetActivePage<NotificationPage>(msg);
            LogSrv.Instance.Error(exMsg);
        }
        finally
        {
            // Runs on success, failure and the no-selection return. It recomputes the enabled
            // flags and closes the window.
            StatusManager.StopLong();
            IsDisplayedPlansInit = false;
            SetIsEnabled();
            w.Close();
        }

    }

    #endregion

    #region load

    private async Task LoadAreaSchemas()
    {
        try
        {
            IsDisplayedPlansInit = true;

            ObservableCollection<ProjectPM> schemas = _projectService.GetProjects();
            // The active project is excluded by Id, so its own plans never appear as a source.
            AreaSchemas = new ObservableCollection<ProjectPM>(
                schemas.Where(a => a.Id != _projectService.ActiveProject.Id)); // Exclude current project

            // Null when no other project exists.
            SelectedAreaSchema = AreaSchemas.FirstOrDefault();

            // Setting AreaPlans already raises DisplayedAreaPlans. SetIsEnabled then changes the
            // flags, and the list is raised again below.
            AreaPlans = await _projectService.GetAreaPlansByProjects();

            SetIsEnabled();

            OnPropertyChanged(nameof(DisplayedAreaPlans)); // Filtered
        }
        catch (Exception ex)
        {
            string msg = ResourceEmbeddedSrv.Instance.GetResource("TXT_ERROR_LOADING_AREAPLANS");
            string exMsg = ExceptionMsg.GetMsg(ex);

            // Load errors show the notification page, log the detail, and leave AreaPlans as it
            // was.
            PageMngr.SetActivePage<NotificationPage>(msg);
            LogSrv.Instance.Error(exMsg);
        }
        finally
        {
            // Runs whether the load succeeded or failed.
            IsDisplayedPlansInit = false;
        }
    }

    private void SetIsEnabled() // Disabled existing area plans
    {
        foreach (BaseAreaPlanPM areaPlan in AreaPlans)
        {
            // A plan is disabled when any area plan child of Building has the same LevelId. For
            // example, if the building holds a plan on level 12, every source plan on level 12
            // becomes disabled, whatever its project.
            bool isExist = Building.Children.Any(x => x is BaseAreaPlanPM a && a.LevelId == areaPlan.LevelId);
            if (isExist)
            {
                areaPlan.IsEnabled = false; // DataGrid update row
            }
            else
            {
                areaPlan.IsEnabled = true;
            }
        }
    }


    #endregion

    #endregion
}
