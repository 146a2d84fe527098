/*
 * Backs the calculation report view. It holds the calculated items, the item-availability table,
 * the per-instance result rows and the report header, and exposes the commands the view binds to.
 * OnUpdateTitleCalculated or OnUpdateTitleSaved must run only after CalcReportStartEndTime is set,
 * because both read its end time. Only OnUpdateTitleCalculated records CurDocument, which both
 * show commands compare with MainVM.CurDocument before asking IDataProvider to highlight instances
 * in Revit. The selected tab decides whether export is enabled and which collection goes to Excel,
 * and the RTL toggle is written back into the shared application settings.
 */
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
using RENTERIX.DL;
using RENTERIX.PL.Views;
using TCADCATCOM.Utils;

namespace RENTERIX.PL.ViewModels;

public class CalculateItemsVM : BaseVM
{
    public CalculateItemsVM()
    {
        InitCommands();
    }

    /// <summary>
    /// Document the report was calculated for. OnUpdateTitleCalculated sets it, and both show
    /// commands compare it with MainVM.CurDocument. Its setter raises no change notification.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ActiveViewDocument? _curDocument;
    public ActiveViewDocument? CurDocument
    {
        get => _curDocument;
        set => _curDocument = value;
    }

    /// <summary>
    /// Item-availability table, exported when the selected tab's caption contains the availability
    /// text. ShowElementCmd reads column 0 of its rows as an element id stored as a string.
    /// </summary>
    public DataTable DataReut
    {
        get { return _dataReut; }
        set { SetProperty(ref _dataReut, value); OnPropertyChanged(nameof(DataReut)); }
    }
    private DataTable _dataReut = new();

    public string CalcReportHeader
    {
        get { return _calcReportHeader; }
        set { SetProperty(ref _calcReportHeader, value); OnPropertyChanged(nameof(CalcReportHeader)); }
    }
    private string _calcReportHeader = "Расчет документа ";

    public ObservableCollection<CalculateItemM> CalculateItemCollM
    {
        get { return _calculateItemCollM; }
        set { SetProperty(ref _calculateItemCollM, value); OnPropertyChanged(nameof(CalculateItemCollM)); }
    }
    private ObservableCollection<CalculateItemM> _calculateItemCollM = new ObservableCollection<CalculateItemM>();

    public CalcReportStartEndTimeM CalcReportStartEndTime
    {
        get { return _calcReportStartEndTime; }
        set { SetProperty(ref _calcReportStartEndTime, value); OnPropertyChanged(nameof(CalcReportStartEndTime)); }
    }
    /// <summary>
    /// Not assigned here. It must be set before export or either title update runs, since all of
    /// them call GetEndTime on it.
    /// </summary>
    private CalcReportStartEndTimeM _calcReportStartEndTime;

    public ObservableCollection<CommonCalcReportM> Result1CollM
    {
        get { return _result1CollM; }
        set { SetProperty(ref _result1CollM, value); OnPropertyChanged(nameof(Result1CollM)); }
    }
    private ObservableCollection<CommonCalcReportM> _result1CollM = new ObservableCollection<CommonCalcReportM>();

    public bool IsRTL
    {
        get { return _isRTL; }
        set { SetProperty(ref _isRTL, value); OnPropertyChanged(nameof(IsRTL)); }
    }
    private bool _isRTL = false;

    public string TabSelectedValue
    {
        get { return _tabSelectedValue; }
        set
        {
            SetProperty(ref _tabSelectedValue, value);
            OnPropertyChanged();
            // Re-evaluates export availability on every assignment, even when the value has not
            // changed.
            TabSelectedValueOnChanged();
        }
    }
    private string _tabSelectedValue = string.Empty;

    /// <summary>
    /// Matches by substring, so any caption that merely contains one of the two texts enables
    /// export. Every other caption disables it.
    /// </summary>
    private void TabSelectedValueOnChanged()
    {
        if (TabSelectedValue.Contains("Группировка значений по окну"))
        {
            IsEnabledExportToExcelBtn = true;
        }
        else if (TabSelectedValue.Contains("Наличие элементов"))
        {
            IsEnabledExportToExcelBtn = true;
        }
        else
        {
            IsEnabledExportToExcelBtn = false;
        }
    }

    public bool IsEnabledExportToExcelBtn
    {
        get { return _isEnabledExportToExcelBtn; }
        set { SetProperty(ref _isEnabledExportToExcelBtn, value); OnPropertyChanged(nameof(IsEnabledExportToExcelBtn)); }
    }
    private bool _isEnabledExportToExcelBtn = false;

    public RelayCommand? CloseCmd { get; private set; }
    public RelayCommand? ExportToExcelCmd { get; private set; }
    public RelayCommand? FocusableChangedCmd { get; private set; }
    public RelayCommand<object>? ShowElementsCmd { get; private set; }
    public RelayCommand<object>? ShowElementCmd { get; private set; }
    public RelayCommand? BtnRTLCmd { get; private set; }
    private void InitCommands()
    {
        CloseCmd = new RelayCommand(OnCloseCmdExecute, CanCloseCmdExecute);
        ExportToExcelCmd = new RelayCommand(OnExportToExcelCmdExecute, CanExportToExcelCmdExecute);
        FocusableChangedCmd = new RelayCommand(OnFocusableChangedCmdExecute, CanFocusableChangedCmdExecute);
        ShowElementsCmd = new RelayCommand<object>(OnShowElementsCmdExecuted, CanShowElementsCmdExecute);
        ShowElementCmd = new RelayCommand<object>(OnShowElementCmdExecuted, CanShowElementCmdExecute);
        BtnRTLCmd = new RelayCommand(OnBtnRTLCmdExecute, CanBtnRTLCmdExecute);
    }

    // Закрыть калькуляцию
    private void OnCloseCmdExecute()
    {
        // The flag is set before the command executes, so MainVM already holds it when
        // ShowCatBrowserCmd runs.
        var mainVM = HostApp.IHstApp!.GetService<MainVM>();
        mainVM.IsShowLastCalculationReport = true;
        mainVM.ShowCatBrowserCmd.Execute(null);
    }
    private bool CanCloseCmdExecute() { return true; }

    // Экспорт в Excel
    private void OnExportToExcelCmdExecute()
    {
        string initialDirectory = @"C:\Users\Администратор\Desktop";

        // The dialog gets a fixed initial directory, the reports folder and a file-name prefix. A
        // null or empty result skips the export entirely.
        string filePath = HostApp.IHstApp.GetService<IRvtDlgSrv>().SaveFileDialogShow(initialDirectory, GetReportsDirectory(), GetDefaultFileName());

        if (!string.IsNullOrEmpty(filePath))
        {
            IDataProvider dataProvider = HostApp.IHstApp.GetService<IDataProvider>();
            // The availability tab exports the DataReut table. Every other tab, including the
            // second tab that enables the button, exports CalculateItemCollM. Both calls stamp the
            // report end time and the active document name.
            if (TabSelectedValue.Contains("Наличие элементов"))
            {
                dataProvider.ExportReutToExcel(filePath, _dataReut, CalcReportStartEndTime.GetEndTime("Дата и время"), MainVM.CurDocument.GetDocName());
            }
            else
            {
                dataProvider.ExportCalculateItemToExcel(filePath, _calculateItemCollM, CalcReportStartEndTime.GetEndTime("Дата и время"), MainVM.CurDocument.GetDocName());
            }
        }
    }
    /// <summary>
    /// Returns the "Отчёты" subfolder of the host's current directory. For example, D:\Plugin gives
    /// D:\Plugin\Отчёты. The folder is not created here.
    /// </summary>
    private string GetReportsDirectory()
    {
        string documentsPath = string.Empty;
        string desktopPath = System.IO.Path.Combine(HostApp.IHstApp.GetCurrentDir(), "Отчёты");
        documentsPath = desktopPath;
        return documentsPath;
    }

    /// <summary>
    /// Builds a prefix from the document name without its extension, the active catalog name and
    /// its version, ending with an underscore. For example, House.rvt with catalog Base version 2
    /// gives House_Base_2_.
    /// </summary>
    private string GetDefaultFileName()
    {
        string filename = string.Empty;
        DateTime dateTimeOfCreation = DateTime.Now;
        MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
        string tmpFileName = $"{MainVM.CurDocument.GetDocNameWithoutExtension()}_{mainVM.ActiveCatalogInfo.Name}_{mainVM.ActiveCatalogInfo.Version}_";
        filename = tmpFileName;
        return filename;
    }
    private bool CanExportToExcelCmdExecute() { return true; }


    // Фокус на экране
    private void OnFocusableChangedCmdExecute()
    {
        int focusState = 0;
    }
    private bool CanFocusableChangedCmdExecute() { return true; }


    // Показать/скрыть элементы/комлекты элементов/инветарь на модели Revit
    private void OnShowElementsCmdExecuted(object? parametr)
    {
        // Instances belong to the document the report was calculated for. If a different document
        // is active, a warning naming the active document is shown and nothing is highlighted.
        if (!CurDocument.IsEqual(MainVM.CurDocument))
        {
            HostApp.IHstApp.GetService<IRvtDlgSrv>().Warning(string.Format(AppSettings.DocNotMatchCatMsg, MainVM.CurDocument.GetDocName()));
            return;
        }

        // parametr is expected to be a CalculateItemM, and its whole InstanceList is sent in one
        // call.
        CalculateItemM calculateM = parametr as CalculateItemM;
        HostApp.IHstApp.GetService<IDataProvider>().OnShowSelectedOnRevit(calculateM.InstanceList);
    }
    private bool CanShowElementsCmdExecute(object? parametr) { return true; }

    // Показать/скрыть элемент на модели Revit
    private void OnShowElementCmdExecuted(object? parametr)
    {
        if (!CurDocument.IsEqual(MainVM.CurDocument))
        {
            HostApp.IHstApp.GetService<IRvtDlgSrv>().Warning(string.Format(AppSettings.DocNotMatchCatMsg, MainVM.CurDocument.GetDocName()));
            return;
        }

        // Only exact types match. A CommonCalcReportM gives its InstId, and a DataRowView gives
        // column 0 parsed from a string, so "123456" becomes 123456L. Any other type leaves the
        // list empty, and the empty list is still passed on.
        List<long> instIds = [];
        if (parametr.GetType() == typeof(CommonCalcReportM))
        {
            CommonCalcReportM reportM = parametr as CommonCalcReportM;
            instIds = [reportM.InstId];
        }
        else if (parametr.GetType() == typeof(DataRowView))
        {
            DataRowView rowView = parametr as DataRowView;
            // Column 0 must hold the id as text. A non-string value fails the cast, and
            // non-numeric text fails long.Parse.
            long instId = long.Parse((string)rowView.Row.ItemArray[0]);
            instIds = [instId];
        }

        HostApp.IHstApp.GetService<IDataProvider>().OnShowSelectedOnRevit(instIds);
    }

    private bool CanShowElementCmdExecute(object? parametr)
    {
        // A null parameter disables the command, so the execute method does not check for null
        // again.
        if (parametr == null)
        {
            return false;
        }

        return true;
    }


    // Переключить поток информации по окну справа налево
    private void OnBtnRTLCmdExecute()
    {
        // Flips the current direction; setting IsRTL updates the bound view.
        if (IsRTL is true)
        {
            IsRTL = false;
        }
        else
        {
            IsRTL = true;
        }

        //Сохраняем результат
        MainView mainView = HostApp.IHstApp!.GetService<MainView>() as MainView;
        // MainVM is taken here from MainView's DataContext rather than resolved directly. The flag
        // goes into its AppSettings, and the whole settings object is written through
        // IDataProvider, so the choice is kept.
        MainVM mainVM = mainView.DataContext as MainVM;
        mainVM.AppSettings.IsCalcViewRTL = IsRTL;
        HostApp.IHstApp.GetService<IDataProvider>().AppSettingsWrite(mainVM.AppSettings);
    }
    private bool CanBtnRTLCmdExecute()
    {
        return true;
    }

    public void OnUpdateTitleSaved()
    {
        // Header for a report loaded from saved results. CurDocument keeps whatever value it
        // already had.
        CalcReportHeader = "Рассчитаные сохранённые элементы " + _calcReportStartEndTime.GetEndTime("Дата и время");
    }

    public void OnUpdateTitleCalculated()
    {
        // Captures the active document here, so the show commands later match against the document
        // that was active at calculation time.
        CalcReportHeader = "Рассчитанные элементы " + _calcReportStartEndTime.GetEndTime("Дата и время");
        CurDocument = MainVM.CurDocument;
    }
}
