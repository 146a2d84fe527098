/*
 * Acts as the view model for a list of sheets in a WPF window. It reorders and checks the sheets
 * in Children, holds the export options and runs the export. OpenExport loads the saved export
 * settings into the bound properties and hooks each child's IsChecked change, so IsCanExport and
 * IsSheetSelected are recomputed. Closing that window unchecks every child and removes those
 * hooks. Export saves the current options, checks sheet names, the folder and that the checked
 * sheets are adjacent, then prepares views, exports, stores the sheet order and restores the views
 * in every case. A checkbox change on one sheet in SelectedSheets is copied to the other selected
 * sheets.
 */
using CommunityToolkit.Mvvm.Input;
using MahApps.Metro.Controls.Dialogs;
using MiniExcelLibs.OpenXml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FENLARIA.DL.Models;
using FENLARIA.Exceptions;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Pages;
using FENLARIA.PL.Windows;
using FENLARIA.SL;

namespace FENLARIA.PL.Models
{
  /// <summary>
  /// Implements IDataErrorInfo so that WPF bindings validate ExportLocation through the indexer
  /// below. That validation also updates IsCanExport as a side effect.
  /// </summary>
  public class SheetCollectionPM : BasePM, IDataErrorInfo
  {
    private bool isInitializing;
    /// <summary>
    /// Starts true and stays true until the indexer, ChangeCanExportStatuse or a checkbox change on
    /// a child computes it again.
    /// </summary>
    private bool isCanExport = true;
    private bool isOpenAfterExport;
    private bool isRunCheck;
    private bool isNotRunCheck;
    private bool isExportDxf;
    /// <summary>
    /// The constructor attaches OnSelectedSheetsCollectionChanged to this initial instance only.
    /// </summary>
    private ObservableCollection<SheetPM> selectedSheets = new();
    /// <summary>
    /// Holds only a starting value. OpenExport and Restore replace it with the path from the
    /// application settings.
    /// </summary>
    private string exportLocation = SD.DEFAULT_EXPORT_PATH;
    private ICommand? checkAllCommand;
    private ICommand? uncheckAllCommand;
    private ICommand? upItemCommand;
    private ICommand? downItemCommand;
    private ICommand? shrinkItemsCommand;
    private ICommand? saveCommand;
    private ICommand? openExportSettingsCommand;
    private ICommand? fileBrowsingCommand;
    private ICommand? restoreCommand;

    #region Resources
    /// <summary>
    /// Each property in this region returns the text that ResourceEmbeddedSrv gives for the key
    /// produced by GetPropertyName, so each value is looked up again on every read.
    /// </summary>
    public string VALIDATION_MSG_SELECT_SHEET_TO_CONTINUE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_SETTINGS_CTRL_TEXT_VALIDATE_BEFORE_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_SETTINGS_CTRL_TEXT_EXPORT_DWFX => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_SETTINGS_CTRL_WATERMARK_FOLDER_DIR => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_SETTINGS_CTRL_TEXT_OPEN_FOLDER_AFTER_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_CHECK_ALL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_UNCHECK_ALL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_CLOSE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_TOOLTIP_MOVE_UP => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_TOOLTIP_MOVE_DOWN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_TOOTIP_SAVE_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_PROJ_BOX_HEADER_SELECT_SHEETS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_RESTORE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_PROJ_BTN_TOOTIP_ORG_SELCTED_ELEMS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_PROJ_BTN_TOOTIP_ORG_SAVE_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_PROJ_BTN_TOOTIP_EXPORT_SETTINGS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    public string EXPORT_PROJ_DATAGRID_HEADER_NAME => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_PROJ_DATAGRID_HEADER_WIDTH => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_PROJ_DATAGRID_HEADER_HEIGHT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_PROJ_DATAGRID_HEADER_VIEW_COUNT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_PROJ_BTN_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_CREATE_SHEET => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_PROJ_EXPORT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_PROJ_TEXT_EXPORT_LOCATION => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_EXPAND_CHLIDRN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_COLLAPSE_CHLIDRN => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string TREE_VIEW_PAGE_IMG_TOOLTIP_PROJ_SHEETS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string TREE_VIEW_PAGE_IMG_TOOLTIP_DBL_CLICK_EXPAND => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string EXPORT_PROJ_WATEMARK_SELECT_ALL_THAT_APPLY => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_RADIO_YES => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    public string BTN_RADIO_NO => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());
    #endregion

    public bool IsInitializing
    {
      get { return isInitializing; }
      set
      {
        _ = SetProperty(ref isInitializing, value);
        OnPropertyChanged();
      }
    }
    public bool IsCanExport
    {
      get { return isCanExport; }
      set
      {
        _ = SetProperty(ref isCanExport, value);
        OnPropertyChanged();
      }
    }
    /// <summary>
    /// Assigning a new collection subscribes its items to PmOnPropertyChanged. Items of the
    /// previous collection stay subscribed until they next raise IsChecked, and then
    /// PmOnPropertyChanged detaches them because they are no longer contained.
    /// </summary>
    public ObservableCollection<SheetPM> SelectedSheets
    {
      get { return selectedSheets; }
      set
      {
        SetProperty(ref selectedSheets, value);
        OnPropertyChanged();
        SubscribeSelectedSheets();
      }
    }
    public string ExportLocation
    {
      get { return exportLocation; }
      set
      {
        SetProperty(ref exportLocation, value);
        OnPropertyChanged();
      }
    }
    public bool IsOpenAfterExport
    {
      get { return isOpenAfterExport; }
      set
      {
        SetProperty(ref isOpenAfterExport, value);
        OnPropertyChanged();
      }
    }
    /// <summary>
    /// Raises a change for IsNotRunCheck as well, but that value sits in its own field. Callers
    /// therefore set IsNotRunCheck themselves, as OpenExport and Restore do.
    /// </summary>
    public bool IsRunCheck
    {
      get { return isRunCheck; }
      set
      {
        SetProperty(ref isRunCheck, value);
        OnPropertyChanged();
        OnPropertyChanged(nameof(IsNotRunCheck));
      }
    }
    public bool IsNotRunCheck
    {
      get { return isNotRunCheck; }
      set
      {
        SetProperty(ref isNotRunCheck, value);
        OnPropertyChanged();
      }
    }
    public bool IsExportDxf
    {
      get { return isExportDxf; }
      set
      {
        SetProperty(ref isExportDxf, value);
        OnPropertyChanged();
        OnPropertyChanged(nameof(IsNotExportDxf));
      }
    }
    /// <summary>
    /// Computed from IsExportDxf, so it needs no field. The IsExportDxf setter raises its change
    /// notification.
    /// </summary>
    public bool IsNotExportDxf => !IsExportDxf;

    public ICommand CheckAllCommand
    {
      get { return checkAllCommand!; }
      private set { checkAllCommand = value; }
    }
    public ICommand UncheckAllCommand
    {
      get { return uncheckAllCommand!; }
      private set { uncheckAllCommand = value; }
    }
    public ICommand UpItemCommand
    {
      get { return upItemCommand!; }
      private set { upItemCommand = value; }
    }
    public ICommand DownItemCommand
    {
      get { return downItemCommand!; }
      private set { downItemCommand = value; }
    }
    public ICommand ShrinkItemsCommand
    {
      get { return shrinkItemsCommand!; }
      private set { shrinkItemsCommand = value; }
    }
    public ICommand SaveCommand
    {
      get { return saveCommand!; }
      private set { saveCommand = value; }
    }
    public ICommand OpenExportSettingsCommand
    {
      get { return openExportSettingsCommand!; }
      private set { openExportSettingsCommand = value; }
    }
    public ICommand FileBrowsingCommand
    {
      get { return fileBrowsingCommand!; }
      private set { fileBrowsingCommand = value; }
    }
    public ICommand RestoreCommand
    {
      get { return restoreCommand!; }
      private set { restoreCommand = value; }
    }

    /// <summary>
    /// Wires each command to its private handler. The row-moving commands and Save take the
    /// DataGrid or window from the command parameter and return early for anything else.
    /// </summary>
    public SheetCollectionPM()
    {
      CheckAllCommand = new RelayCommand(CheckAll);
      UncheckAllCommand = new RelayCommand(UncheckAll);
      UpItemCommand = new RelayCommand<object>(UpItem);
      DownItemCommand = new RelayCommand<object>(DownItem);
      ShrinkItemsCommand = new RelayCommand<object>(LeftItem);
      SaveCommand = new RelayCommand<object>(Save);
      OpenExportSettingsCommand = new RelayCommand<object>(OpenExportSettings);
      FileBrowsingCommand = new RelayCommand(BrowseFile);
      RestoreCommand = new RelayCommand(Restore);
      SelectedSheets.CollectionChanged += OnSelectedSheetsCollectionChanged;
    }

    /// <summary>
    /// Returns true only while no child is checked. ChangeCanExportStatuse and Item_PropertyChanged
    /// raise its change notification because it has no setter.
    /// </summary>
    public bool IsSheetSelected
    {
      get
      {
        return !Children.Any(x => x.IsChecked);
      }
    }

    public string Error => string.Empty;

    /// <summary>
    /// Validates only ExportLocation. A blank path or a folder that does not exist returns a
    /// resource message and forces IsCanExport to false. Every other column, and a valid path,
    /// recomputes IsCanExport and returns an empty string, which means no error.
    /// </summary>
    public string this[string columnName]
    {
      get
        {
        if (columnName == nameof(ExportLocation))
        {
          if (string.IsNullOrWhiteSpace(ExportLocation))
          {
            IsCanExport = false;
            return ResourceEmbeddedSrv.Instance.GetResource(nameof(NG_MsgEn.NG_MSG_EN_ERROR_INVALID_PATH));
          }
          if (!Directory.Exists(ExportLocation))
          {
            IsCanExport = false;
            return ResourceEmbeddedSrv.Instance.GetResource(nameof(NG_MsgEn.NG_MSG_EN_ERROR_NOT_EXIST_PATH));
          }

        }
        ChangeCanExportStatuse();
        return string.Empty; // No validation error for other properties
      }
    }
    /// <summary>
    /// Enables export only when all three hold: the path is not blank, the folder exists, and at
    /// least one child is checked. For example, a valid folder with no checked sheet gives false.
    /// </summary>
    private void ChangeCanExportStatuse()
    {
      IsCanExport = !string.IsNullOrWhiteSpace(ExportLocation)
                    && Directory.Exists(ExportLocation)
                    && Children.Any(x => x.IsChecked);
      OnPropertyChanged(nameof(IsSheetSelected));
    }


    private void BrowseFile()
    {
      // Asks the folder browser service for a folder, titled with a resource string.
      string desginFile = HostApp.GetSrv<IApplicationDialogsService>()
                                 .ShowFolderBrowserDialog(ResourceEmbeddedSrv.Instance.GetResource(nameof(NG_MsgEn.NG_MSG_EN_FOLDER_BROWSER_DIALOG_TITLE)),
                                                          true);
      // An empty result leaves the current location unchanged, so ExportLocation is only replaced
      // by a non-empty choice.
      ExportLocation = desginFile == string.Empty ? ExportLocation : desginFile;
    }
    /// <summary>
    /// Moves each selected row one place up. Rows are matched by Id, not by reference. Scanning
    /// from the top keeps a block of adjacent selected rows together: with [A,B,C] and B,C
    /// selected, B moves to 0 and then C moves to 1, giving [B,C,A].
    /// </summary>
    private void UpItem(object obj)
    {
      if (obj is not DataGrid dataGrid)
        return;
      if (dataGrid.SelectedItems is null)
        return;
      List<BasePM> selectedItems = dataGrid.SelectedItems.Cast<BasePM>().ToList();

      for (int i = 0; i < Children.Count; i++)
      {
        BasePM selectedItem = Children[i];
        if (selectedItems.Any(x => x.Id == selectedItem.Id))
        {
          int indexSelectedItem = Children.IndexOf(selectedItem);
          // A selected first row wraps around to the end and ends the pass, so selected rows after
          // it are not moved in that call.
          if (indexSelectedItem == 0)
          {
            Children.Move(indexSelectedItem, Children.Count - 1);
            break;
          }
          Children.Move(indexSelectedItem, indexSelectedItem - 1);
        }
      }
      dataGrid.UpdateLayout();
    }
    /// <summary>
    /// Mirror of UpItem. It scans from the bottom so that adjacent selected rows shift down
    /// together, and a selected last row wraps to index 0 and stops the pass.
    /// </summary>
    private void DownItem(object obj)
    {
      if (obj is not DataGrid dataGrid)
        return;
      if (dataGrid.SelectedItems is null)
        return;
      List<BasePM> selectedItems = dataGrid.SelectedItems.Cast<BasePM>().ToList();

      for (int i = Children.Count - 1; i >= 0; i--)
      {
        BasePM selectedItem = Children[i];

        if (selectedItems.Any(x => x.Id == selectedItem.Id))
        {
          int indexSelectedItem = Children.IndexOf(selectedItem);
          if (indexSelectedItem == Children.Count - 1)
          {
            Children.Move(indexSelectedItem, 0);
            break;
          }
          Children.Move(indexSelectedItem, indexSelectedItem + 1);
        }
      }
      dataGrid.UpdateLayout();
    }
    /// <summary>
    /// Gathers the selected rows into one block just after the first selected row, keeping their
    /// relative order. For example, with [A,B,C,D,E] and B,D selected, B fixes index 1 and D moves
    /// to 2, giving [A,B,D,C,E].
    /// </summary>
    private void LeftItem(object obj)
    {
      if (obj is not DataGrid dataGrid)
        return;
      if (dataGrid.SelectedItems is null)
        return;
      List<BasePM> selectedItems = dataGrid.SelectedItems.Cast<BasePM>().ToList();
      // Stays -1 until the first selected row is found. After that it holds the slot the next
      // selected row moves into.
      int index = -1;
      for (int i = 0; i < Children.Count; i++)
      {
        BasePM selectedItem = Children[i];

        if (selectedItems.Any(x => x.Id == selectedItem.Id))
        {
          int indexSelectedItem = Children.IndexOf(selectedItem);
          if (index == -1)
          {
            index = indexSelectedItem;
          }
          else
          {
            index++;
            Children.Move(indexSelectedItem, index);
          }
        }
      }
      dataGrid.UpdateLayout();
    }
    /// <summary>
    /// Opens the sheets manager with every BaseAreaPlanPM sibling taken from Parent.Children. It
    /// flags a refresh when that window closes.
    /// </summary>
    public override void OpenSettings(object obj)
    {
      if (obj is not Page)
        return;

      try
      {
        ObservableCollection<BaseAreaPlanPM> areaPlanPMs = new(Parent!.Children.Where(x => x is BaseAreaPlanPM)
                                                                                     .Cast<BaseAreaPlanPM>());

        SheetsManagerWindow wnd = ApplicationDialogsService.ShowWindow<SheetsManagerWindow>(null, null, areaPlanPMs);
        wnd.Closing += NeedRefreshStatuse;
      }
      catch (Exception ex)
      {
        StatusManager.IsLoading = false;
        WriteError(ex);
      }
    }

    public override void OpenExport(object obj)
    {
      if (obj is not Page)
        return;

      try
      {
        // Opens the export window first and only then copies the saved export settings into the
        // bound properties.
        ExportProjectWindow wnd = ApplicationDialogsService.ShowWindow<ExportProjectWindow>(this);
        ApplicationSettingsPM settings = Mappers.ApplicationSettingsMapper.ToPresentation(ApplicationSettingsService.ApplicationSettings!);
        ExportLocation = settings.ExportSettings!.ExportPath;
        IsOpenAfterExport = settings.ExportSettings.IsOpenExport;
        IsRunCheck = settings.ExportSettings.IsValidateBeforeExport;
        IsNotRunCheck = !IsRunCheck;
        IsExportDxf = settings.ExportSettings.IsExportDwfx;
        // Each call adds a handler to every child. ChangeAllCheckedValue removes them when the
        // window closes, so opening and closing must stay paired to avoid duplicate handlers.
        foreach (var item in Children)
        {
          item.PropertyChanged += Item_PropertyChanged;
        }
        wnd.Closing += ChangeAllCheckedValue;
      }
      catch (Exception ex)
      {
        StatusManager.IsService = false;
        StatusManager.IsLoading = false;
        WriteError(ex);
      }
    }

    /// <summary>
    /// Reacts only to IsChecked, so checking or unchecking a sheet in the export window recomputes
    /// whether export is allowed.
    /// </summary>
    private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(BasePM.IsChecked))
      {
        OnPropertyChanged(nameof(IsSheetSelected));
        ChangeCanExportStatuse();
      }
    }

    /// <summary>
    /// The steps run in a fixed order. The current options are saved first, and a failure there is
    /// only logged. The export then reads its path and flags back from ApplicationSettingsService,
    /// not from the bound properties. Each failed check returns before the try block, so views are
    /// prepared and restored only when the export itself starts.
    /// </summary>
    public override async Task Export(object obj)
    {
      if (obj is not BaseDialogWindow baseitem)
        return;

      try
      {
        ApplicationSettingsPM appSettings = Mappers.ApplicationSettingsMapper.ToPresentation(ApplicationSettingsService.ApplicationSettings!);
        appSettings.ExportSettings!.ExportPath = ExportLocation;
        appSettings.ExportSettings!.IsOpenExport = IsOpenAfterExport;
        appSettings.ExportSettings.IsValidateBeforeExport = IsRunCheck;
        appSettings.ExportSettings.IsExportDwfx = IsExportDxf;
        ApplicationSettingsService.Save(Mappers.ApplicationSettingsMapper.ToData(appSettings));
      }
      catch (Exception ex)
      {
        LogSrv.Instance.Error(ex.Message);
      }

      var settings = ApplicationSettingsService.ApplicationSettings!.ExportSettings!;
      string exportPath = settings.ExportPath!;
      var selectedSheets = Children
                 .Where(c => c.IsChecked)
                 .ToList();
      // With no checked child, the method returns silently without any message.
      if (selectedSheets.Count == 0)
      {
        return;
      }
      // Validate sheet names before export
      foreach (var item in selectedSheets)
      {
        if (!RevitNamingValidator.IsValidRevitName(item.Name, out string? message))
        {
          StatusManager.Warning(message + ": " + item.Name);
          await baseitem.ShowNegativeMessageAsync(ResourceEmbeddedSrv.Instance.GetResource(nameof(NG_MsgEn.NG_MSG_EN_INVALID_SHEET_NAME_TITLE)), item.Name + ": " + message);
          return;
        }
      }

      if (!Directory.Exists(exportPath))
      {
        StatusManager.Error(ResourceEmbeddedSrv.Instance.GetResource(nameof(NG_MsgEn.NG_MSG_EN_INVALID_PATH)));
        // Opens the export settings window so that a valid folder can be chosen, then abandons
        // this export.
        OpenExportSettings(obj);
        return;
      }

      // The checked sheets must form one unbroken run in Children. See IsContinuous.
      if (!IsContinuous())
      {
        await DialogManager.ShowMessageAsync(baseitem,
                                           ResourceEmbeddedSrv.Instance.GetResource(nameof(NG_MsgEn.NG_MSG_EN_SELECT_SHEETS_CONTINUOUSLY_TITLE)),
                                           ResourceEmbeddedSrv.Instance.GetResource(nameof(NG_MsgEn.NG_MSG_EN_SELECT_SHEETS_CONTINUOUSLY_CONTEXT)));
        return;
      }

      // Sheet ids come from the checked SheetPM children. View ids are collected later from their
      // own children.
      List<string> sheetIds = selectedSheets.OfType<SheetPM>().Select(s => s.Id).ToList();

      ProjectPM project = InheritanceHelper.GetParent<ProjectPM>(this);
      if (project is null)
      {
        return;
      }
      MUNI_TYPE muniType = project.Data.MuniType!;
      // Starts empty so the finally block can call RestoreViews safely when a failure happens
      // before the ids are collected.
      List<string> viewIds = new();

      try
      {
        // Disables the window and raises the busy flags. The finally block resets them on every
        // path.
        baseitem.IsEnabled = false;
        IsInitializing = true;
        StatusManager.IsLoading = true;

        if (ApplicationSettingsService.ApplicationSettings.ExportSettings!.IsValidateBeforeExport == true)
        {
          // Turns on every validation option before CheckProject, so a validated export runs all
          // checks. An invalid project stops the export through AAreaException, which leads to the
          // notification page.
          foreach (ValidationOption check in ApplicationSettingsService.ApplicationSettings.BehavioursSettings!.ValidationConfiguration!)
          {
            check.IsChecked = true;
          }
          ProjectService.ActiveProject.CheckProject();
          ApplicationSettingsService.Load();
          //Validate các sheet
          if (ProjectService.ActiveProject.IsValidToExport() == false)
          {
            throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource(nameof(NG_MsgEn.NG_MSG_EN_VALIDATE_BLOCKING_EXPORT_CONTEXT)), null!);
          }
        }

        // Collect view ids from chosen sheets
        viewIds = selectedSheets
                  .OfType<SheetPM>()
                  .SelectMany(s => s.Children)
                  .Select(c => c.Id)
                  .ToList();
        // Prepare views then export sheets
        await ProjectService.PrepareViewsToExport(viewIds);

        // Export Sheets
        await ProjectService.ExportSheet(muniType, sheetIds);
        // Save is async void, so Export does not wait for the sheet order to be stored, and Save
        // handles its own exceptions.
        Save(baseitem);

        StatusManager.Info(ResourceEmbeddedSrv.Instance.GetResource(nameof(NG_MsgEn.NG_MSG_EN_EXPORT_SUCCESS)));
        if (settings.IsOpenExport)
        {
          _ = Process.Start("explorer.exe", exportPath);
        }
        // Warnings left after a successful export are reported through the same AAreaException
        // path, which closes the window and shows the warnings on the notification page.
        if (ProjectService.ActiveProject!.Warnings?.Count > 0)
        {
          throw new AAreaException(ResourceEmbeddedSrv.Instance.GetResource(nameof(NG_MsgEn.NG_MSG_EN_ERROR_EXPORT_VALIDATIONS_CONTEXT)), null!);
        }
      }
      catch (AAreaException ex)
      {
        // For AAreaException the stack trace is logged only when IsLogStackTrace is set, while the
        // page always shows just the message. Any other exception goes to WriteError.
        baseitem.Close();
        StatusManager.IsLoading = false;
        string message = string.Empty;
        if (ApplicationSettingsService.ApplicationSettings!.IsLogStackTrace)
        {
          message = ex.ToString();
        }
        else
        {
          message = ex.Message;
        }
        LogSrv.Instance.Error(message);
        message = ex.Message ?? "";
        PageManager.SetActivePage<NotificationPage>(message, ProjectService.ActiveProject!.Warnings!);
      }
      catch (Exception ex)
      {
        baseitem.Close();
        StatusManager.IsLoading = false;
        WriteError(ex);
      }
      finally
      {
        // Runs on success and on failure alike. RestoreViews catches its own errors so that the
        // window is always re-enabled afterwards.
        await RestoreViews(baseitem, viewIds);
        baseitem.IsEnabled = true;
        IsInitializing = false;
        StatusManager.IsLoading = false;
      }
    }
    private async Task RestoreViews(BaseDialogWindow wnd, List<string> viewIds)
    {
      try
      {
        await ProjectService.RestoreViewsAfterExport(viewIds);
      }
      catch (Exception ex)
      {
        WriteError(ex);
      }
    }
    /// <summary>
    /// Replaces the export settings with a new default instance, pushes those values into the bound
    /// properties and saves them.
    /// </summary>
    private void Restore()
    {
      ApplicationSettingsService.ApplicationSettings!.ExportSettings = new();
      ApplicationSettingsPM settings = Mappers.ApplicationSettingsMapper.ToPresentation(ApplicationSettingsService.ApplicationSettings!);
      ExportLocation = settings.ExportSettings!.ExportPath;
      IsOpenAfterExport = settings.ExportSettings!.IsOpenExport;
      IsRunCheck = settings.ExportSettings.IsValidateBeforeExport;
      IsNotRunCheck = !IsRunCheck;
      IsExportDxf = settings.ExportSettings.IsExportDwfx;
      ApplicationSettingsService.Save(Mappers.ApplicationSettingsMapper.ToData(settings));
    }
    /// <summary>
    /// Returns false as soon as two checked items have a gap between them. For example, checked at
    /// indexes 2 and 3 gives true, but checked at 2 and 4 gives 4 - 2 = 2 and so false. No checked
    /// item, or a single one, gives true.
    /// </summary>
    private bool IsContinuous()
    {
      int start = -1;

      for (int i = 0; i < Children.Count; i++)
      {
        if (Children[i].IsChecked)
        {
          if (start == -1)
          {
            start = i;
          }
          else
          {
            if (i - start != 1)
              return false;
            start = i;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Stores the sheet order as a map from position to Id. Positions are counted over all of
    /// Children, so non-sheet entries leave gaps: [SheetA, X, SheetB] gives {"0": A, "2": B}.
    /// </summary>
    private async void Save(object obj)
    {
      if (obj is not Window wnd)
        return;
      try
      {
        Dictionary<string, string> dic = new();
        foreach (BasePM item in Children)
        {
          if (item is SheetPM)
          {
            dic[Children.IndexOf(item).ToString()] = item.Id;
          }
        }
        ProjectPM proj = InheritanceHelper.GetParent<ProjectPM>(this);
        proj.Data.SheetSet = dic;
        await ProjectService.SaveProjectData(proj);
      }
      catch (Exception ex)
      {
        // A failed save closes the window that was passed in and clears the loading flag.
        wnd.Close();
        StatusManager.IsLoading = false;
        WriteError(ex);
      }
    }

    private void OpenExportSettings(object obj)
    {
      if (obj is not Window wnd)
        return;

      _ = ApplicationDialogsService.ShowWindow<ExportSettingsWindow>(null, wnd);
    }
    /// <summary>
    /// Touches only SheetPM children. Each change raises IsChecked, which runs Item_PropertyChanged
    /// while the export window's handlers are attached.
    /// </summary>
    private void CheckAll()
    {
      foreach (BasePM item in Children)
      {
        if (item is SheetPM)
        {
          item.IsChecked = true;
        }
      }
    }
    private void UncheckAll()
    {
      foreach (BasePM item in Children)
      {
        if (item is SheetPM)
        {
          item.IsChecked = false;
        }
      }
    }

    #region Refresh the UI after changing the isChecked value
    /// <summary>
    /// Unsubscribing first keeps each sheet to a single handler however often this is called.
    /// </summary>
    public void SubscribeSelectedSheets()
    {
      // Always remove first to avoid double-subscribe
      UnsubscribeSelectedSheets();

      foreach (SheetPM pm in SelectedSheets)
      {
        pm.PropertyChanged += PmOnPropertyChanged;
      }
    }

    public void UnsubscribeSelectedSheets()
    {
      foreach (SheetPM pm in SelectedSheets)
      {
        pm.PropertyChanged -= PmOnPropertyChanged;
      }
    }

    /// <summary>
    /// Copies the new IsChecked value of one selected sheet to every other enabled sheet in
    /// SelectedSheets. A sender that is no longer in the collection is detached and ignored.
    /// </summary>
    private void PmOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName != nameof(BasePM.IsChecked))
        return;
      if (sender is SheetPM stale && !SelectedSheets.Contains(stale))
      {
        stale.PropertyChanged -= PmOnPropertyChanged;
        return;
      }

      // Avoid recursion while updating others
      UnsubscribeSelectedSheets();
      try
      {
        BasePM pmm = (BasePM)sender!;
        bool value = pmm.IsChecked;
        foreach (SheetPM pm in SelectedSheets)
        {
          if (!ReferenceEquals(pm, pmm) && pm.IsEnabled)
          {
            pm.IsChecked = value;
          }
        }
      }
      finally
      {
        SubscribeSelectedSheets();
      }
    }
    /// <summary>
    /// Detaches removed items explicitly, because SubscribeSelectedSheets only walks the items
    /// still present. It then subscribes the current items again.
    /// </summary>
    private void OnSelectedSheetsCollectionChanged(object? s, NotifyCollectionChangedEventArgs a)
    {
      if (a.OldItems is not null)
      {
        foreach (SheetPM pm in a.OldItems.OfType<SheetPM>())
        {
          pm.PropertyChanged -= PmOnPropertyChanged;
        }
      }
      SubscribeSelectedSheets();
    }
    #endregion

    /// <summary>
    /// Runs when the sheets manager window closes and sets only the refresh flag.
    /// </summary>
    void NeedRefreshStatuse(object? sender, CancelEventArgs a)
    {
      StatusManager.IsNeedRefresh = true;
    }
    /// <summary>
    /// Unchecks every child before detaching the handlers, so the last Item_PropertyChanged calls
    /// still update IsCanExport. The next OpenExport attaches the handlers again.
    /// </summary>
    void ChangeAllCheckedValue(object? sender, CancelEventArgs a)
    {
      StatusManager.IsNeedRefresh = true;
      foreach (var item in Children)
      {
        item.IsChecked = false;
      }
      foreach (var item in Children)
      {
        item.PropertyChanged -= Item_PropertyChanged;
      }
    }
  }
}
