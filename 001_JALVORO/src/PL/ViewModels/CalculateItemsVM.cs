// .NET
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

// NuGet
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using RENTERIX.DL;
using RENTERIX.PL.Views;

using TCADCATCOM.Utils;
using TCADCATCOM.PL.Models;

namespace RENTERIX.PL.ViewModels
{
    /// <summary>
    /// Builds the catalog calculation report for the view. It turns Result1CollM into a DataTable
    /// pivoted by room, feeds the DataGrid named DataGrid_CalcItems, and handles the export,
    /// show-in-Revit, close and right-to-left commands.
    /// </summary>
    public class CalculateItemsVM : BaseVM
    {
        /// <summary>
        /// Set from MainVM.CurDocument each time FillReutReport runs. The show commands compare it
        /// with the current MainVM document, so it must be filled before they are used. It raises
        /// no change notification.
        /// </summary>
        private TCADCATCOM.DL.Models.ActiveViewDocument curDocument;
        /// <summary>
        /// Table built by FillReutReport. It is rebuilt in place, with columns and rows cleared,
        /// rather than replaced, so the grid's DefaultView binding must be refreshed after each
        /// fill.
        /// </summary>
        private DataTable dataReut = new DataTable();
        private string calcReportHeader = "חישוב קטלוגי" + ByteConst.StringTB;
        private CalcReportStartEndTimeM calcReportStartEndTime;
        /// <summary>
        /// Source rows for FillReutReport. Each entry carries a category name, catalog id, room
        /// name, quantity, unit and instance id.
        /// </summary>
        private ObservableCollection<CommonCalcReportM> result1CollM = new ObservableCollection<CommonCalcReportM>();
        /// <summary>
        /// Item rows exported when the selected tab is not a "Reut" tab. ShowElementsCmd also reads
        /// an entry's InstanceList from here.
        /// </summary>
        private ObservableCollection<CalculateItemM> calculateItemCollM = new ObservableCollection<CalculateItemM>();
        private bool isRTL = false;
        private bool isEnabledExportToExcelBtn = false;
        private string tabSelectedValue = string.Empty;

        public CalculateItemsVM()
        {
            InitializeCommand();
        }

        #region public Properties
        public TCADCATCOM.DL.Models.ActiveViewDocument CurDocument
        {
            get { return curDocument; }
            set { curDocument = value; }
        }

        public DataTable DataReut { 
            get { return dataReut;}
            set { 
                SetProperty(ref dataReut, value);
                OnPropertyChanged(nameof(DataReut));
            }
        }
        public string CalcReportHeader
        {
            get { return calcReportHeader; }
            set
            {
                SetProperty(ref calcReportHeader, value);
                OnPropertyChanged(nameof(CalcReportHeader));
            }
        }
        public ObservableCollection<CalculateItemM> CalculateItemCollM
        {
            get { return calculateItemCollM; }
            set
            {
                SetProperty(ref calculateItemCollM, value);
                OnPropertyChanged(nameof(CalculateItemCollM));
            }
        }
        
        public CalcReportStartEndTimeM CalcReportStartEndTime
        {
            get { return calcReportStartEndTime; }
            set
            {
                SetProperty(ref calcReportStartEndTime, value);
                OnPropertyChanged(nameof(CalcReportStartEndTime));
            }
        }
        public ObservableCollection<CommonCalcReportM> Result1CollM
        {
            get { return result1CollM; }
            set
            {
                SetProperty(ref result1CollM, value);
                OnPropertyChanged(nameof(Result1CollM));
            }
        }
        public bool IsRTL {
            get { return isRTL; }
            set
            {
                SetProperty(ref isRTL, value);
                OnPropertyChanged(nameof(IsRTL));
            }    
        }
        /// <summary>
        /// The setter recomputes IsEnabledExportToExcelBtn on every assignment, so the export
        /// button follows the selected tab.
        /// </summary>
        public string TabSelectedValue {
            get { return tabSelectedValue; }
            set
            {
                SetProperty(ref tabSelectedValue, value);
                OnPropertyChanged(nameof(TabSelectedValue));
                EmableExportToExcelBtn();
            }
        }

        /// <summary>
        /// Enables export when the tab value contains "Reut" or "Items" as a case-sensitive
        /// substring; for example "TabItems" enables it and "Summary" disables it. A null
        /// TabSelectedValue throws here.
        /// </summary>
        private void EmableExportToExcelBtn()
        {
            if (TabSelectedValue.Contains("Reut"))
            {
                IsEnabledExportToExcelBtn = true;
            }
            else if (TabSelectedValue.Contains("Items"))
            {
                IsEnabledExportToExcelBtn = true;
            }
            else
            {
                IsEnabledExportToExcelBtn = false;
            } 

        }

        public bool IsEnabledExportToExcelBtn {
            get { return isEnabledExportToExcelBtn; }
            set { 
                SetProperty(ref isEnabledExportToExcelBtn, value);
                OnPropertyChanged(nameof(IsEnabledExportToExcelBtn));
            }
        }
        #endregion

        #region Commands
        public RelayCommand CloseCmd { get; private set; }
        public RelayCommand ExportToExcelCmd { get; private set; }
        public RelayCommand FocusableChangedCmd { get; private set; }
        public RelayCommand<object> ShowElementsCmd { get; private set; }
        public RelayCommand<object> ShowElementCmd { get; private set; }
        public RelayCommand BtnRTLCmd { get; private set; }
        #endregion

        /// <summary>
        /// Wires each command to its handler. Only ShowElementCmd has a can-execute test that can
        /// return false, which happens for a null parameter.
        /// </summary>
        private void InitializeCommand()
        {
            // Assing to each RelayCommand object.
            CloseCmd = new RelayCommand(OnClose, CanClose);
            ExportToExcelCmd = new RelayCommand(OnExportToExcel, CanExportToExcel);
            FocusableChangedCmd = new RelayCommand(OnFocusableChanged, CanFocusableChanged);
            ShowElementsCmd = new RelayCommand<object>(OnShowElements, CanShowElements);
            ShowElementCmd = new RelayCommand<object>(OnShowElement, CanShowElement);
            BtnRTLCmd = new RelayCommand(OnBtnRTL, CanBtnRTL);
        }

        private void OnClose() { CloseCommand(); }
        private bool CanClose() { return CanCloseCommand(); }
        private void OnExportToExcel() { ExportToExcel(); }
        private bool CanExportToExcel() { return CanExportToExcelCommand(); }
        private void OnFocusableChanged() { FocusableChangedCommnad(); }
        private bool CanFocusableChanged() { return CanFocusableChangedCommnad(); }
        private void OnShowElements(object parameter) { ShowElementsCommand(parameter); }
        private bool CanShowElements(object parameter) { return CanShowElementsCommand(parameter); }
        private void OnShowElement(object parameter) { ShowElementCommand(parameter); }
        private bool CanShowElement(object parameter) { return CanShowElementCommand(parameter); }
        private void OnBtnRTL() { BtnRTLCommand(); }
        private bool CanBtnRTL() { return CanBtnRTLCommand(); }

        /// <summary>
        /// The method is called, when the calculation report form is being closed.
        /// </summary>
        private void CloseCommand()
        {
            // Marks that the last calculation report should be shown again, then runs MainVM's
            // catalog-browser command to leave this view.
            MainVM mvm = HostApp.IHstApp.GetService<MainVM>();
            mvm.IsShowLastCalculationReport = true;
            mvm.ShowCatBrowserCmd.Execute(null);
        }

        private bool CanCloseCommand()
        {
            return true;
        }

        /// <summary>
        /// The method is called, when the selected report tab is exported to an Excel file.
        /// </summary>
        private void ExportToExcel()
        {
            string headerDlg = "שמור בקובץ";
            string defaultFileName = "Reut_";
            DateTime dateTime = DateTime.Now;
            // Date parts are joined without zero padding, so minute 5 appears as "_5" and names do
            // not sort by time as text.
            string FileName = defaultFileName + dateTime.Year + "_" + dateTime.Month + "_" + dateTime.Day + "_" + dateTime.Hour + "_" + dateTime.Minute + "_" + dateTime.Second;

            // Opens the save dialog in the "Reports" folder under the host's current directory. A
            // null or empty path returned by the dialog skips the export.
            string filePath = HostApp.IHstApp.GetService<TCADCATCOM.SL.IRvtDlgSrv>().SaveFileDialogShow(headerDlg, Path.Combine(HostApp.IHstApp.GetCurrentDir(), "Reports"), FileName);

            if (!string.IsNullOrEmpty(filePath))
            {
                IDataProvider dp = HostApp.IHstApp.GetService<IDataProvider>();

                // Any tab value containing "Reut" exports the pivot table. Every other tab,
                // including ones that disabled the button, exports the item collection.
                // CalcReportStartEndTime must be set beforehand, because both branches read its
                // "ReutReportResult1DateTime" end time.
                if (TabSelectedValue.Contains("Reut") == true)
                {
                    dp.ExportReutToExcel(filePath, dataReut, CalcReportStartEndTime.GetEndTime("ReutReportResult1DateTime"), MainVM.CurDocument.GetDocName());
                }
                else
                {
                    dp.ExportCalculateItemToExcel(filePath, calculateItemCollM, CalcReportStartEndTime.GetEndTime("ReutReportResult1DateTime"), MainVM.CurDocument.GetDocName());
                }
            }
        }
        private bool CanExportToExcelCommand()
        {
            return true;
        }

        /// <summary>
        /// The method is called, when workform menu item is focus change event.
        /// </summary>
        private void FocusableChangedCommnad()
        {
        }
        private bool CanFocusableChangedCommnad()
        {
            return true;
        }

        /// <summary>
        /// The method is called, when the instances of a calculated item are to be shown in Revit.
        /// </summary>
        private void ShowElementsCommand(object itemObj)
        {
            // Refuses to act when the report was built for a different document than the one now
            // active in MainVM, and shows a warning naming the active document.
            if (CurDocument.IsEqual(MainVM.CurDocument) is false)
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.IRvtDlgSrv>().Warning(string.Format("Items operations are allowed at the active view only ({0}).", MainVM.CurDocument.GetDocName()));
                return;
            }
            // The parameter is expected to be a CalculateItemM; its InstanceList is passed to
            // Revit as a whole.
            TCADCATCOM.PL.Models.CalculateItemM singalItem = itemObj as TCADCATCOM.PL.Models.CalculateItemM;

            IDataProvider dp = HostApp.IHstApp.GetService<IDataProvider>();
            dp.OnShowSelectedOnRevit(singalItem.InstanceList);
        }
        private bool CanShowElementsCommand(object parameterObj)
        {
            return true;
        }

        /// <summary>
        /// The method is called, when a single report row is to be shown in Revit.
        /// </summary>
        private void ShowElementCommand(object itemObj)
        {
            if (CurDocument.IsEqual(MainVM.CurDocument) is false)
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.IRvtDlgSrv>().Warning(string.Format("Items operations are allowed at the active view only ({0}).", MainVM.CurDocument.GetDocName()));
                return;
            }
            IDataProvider dp = HostApp.IHstApp.GetService<IDataProvider>();
            List<long> instIds = new List<long>();
            // Accepts two row shapes. A CommonCalcReportM gives its InstId directly. A DataRowView
            // from the DataReut grid gives the value in its first column. Any other type sends an
            // empty id list.
            if (itemObj.GetType() == typeof(TCADCATCOM.PL.Models.CommonCalcReportM))
            {
                TCADCATCOM.PL.Models.CommonCalcReportM item = itemObj as TCADCATCOM.PL.Models.CommonCalcReportM;
                instIds = new List<long>() { item.InstId };
            }
            else if (itemObj.GetType() == typeof(DataRowView))
            {
                DataRowView item = itemObj as DataRowView;
                // The first column of DataReut is added with no type, so it defaults to string and
                // stores InstId as text. That is why the value is cast to string and parsed; an id
                // outside int range would throw here.
                int cell1Value = int.Parse((string)item.Row.ItemArray[0]);
                instIds = new List<long>() { cell1Value };
            }
            dp.OnShowSelectedOnRevit(instIds);
        }
        private bool CanShowElementCommand(object parameterObj)
        {
            // Disables the command when no row is passed, so the handler never sees a null item.
            if (parameterObj == null)
                return false;

            return true;
        }

        /// <summary>
        /// The method is called, when the right-to-left layout button is clicked.
        /// </summary>
        private void BtnRTLCommand()
        {
            // Toggles the layout flag. The new value is then written to the app settings and
            // saved, so the choice persists across sessions.
            if (IsRTL == true)
            {
                IsRTL = false;
            }
            else
            {
                IsRTL = true;
            }

            // Reaches MainVM through MainView's DataContext. The view must already be resolved and
            // bound to a MainVM, otherwise mvm is null.
            MainVM mvm = ((FrameworkElement)HostApp.IHstApp.GetService<MainView>()).DataContext as MainVM;
            mvm.AppSettings.IsCalcViewRTL = IsRTL;
            HostApp.IHstApp.GetService<IDataProvider>().AppSettingsWrite(mvm.AppSettings);
        }
        private bool CanBtnRTLCommand()
        {
            return true;
        }
        public void OnUpdateTitleSaved()
        {
            // Appends the saved end time stored under "ReutReportResult1SavedDateTime" to the
            // header text. calcReportStartEndTime must not be null.
            CalcReportHeader = "חישוב פריטי אינסטלציה-עודכן לאחרונה בתאריך:" + calcReportStartEndTime.GetEndTime("ReutReportResult1SavedDateTime");
        }
        public void OnUpdateTitleCalculated()
        {
            // Reads the same saved-time key as OnUpdateTitleSaved, so both produce the same
            // header.
            CalcReportHeader = "חישוב פריטי אינסטלציה-עודכן לאחרונה בתאריך:" + calcReportStartEndTime.GetEndTime("ReutReportResult1SavedDateTime");
        }
        /// <summary>
        /// Rebuilds the pivot report from Result1CollM and records the active document so the show
        /// commands can check it later.
        /// </summary>
        public void FillReutReport()
        {
            CurDocument = MainVM.CurDocument;

            // Columns and rows are both cleared so repeated calls do not duplicate columns from an
            // earlier room set.
            DataReut.Columns.Clear();
            DataReut.Rows.Clear();

            List<CommonCalcReportM> reports = Result1CollM.ToList();
            List<string> roomNames = CatalogHelper.GetRooms(reports);
            List<string> collCatName = CatalogHelper.GetCategoryNameColl(reports);
            
            // Column order is fixed: instance id, name, code, one column per room, an optional
            // no-room column, and a final general total. Row values are filled in the same order,
            // matched by column name.
            DataReut.Columns.Add("מזהה מופע");
            DataReut.Columns.Add("שם קטלוגי", typeof(string));
            DataReut.Columns.Add("קוד קטלוגי", typeof(string));

            roomNames.ForEach(c => DataReut.Columns.Add(c, typeof(string)));

            // The no-room column is added only when some report has no room, so rooms A and B
            // without such reports give seven columns.
            if (CatalogHelper.IsContainOutOfRoom(reports))
            {
                DataReut.Columns.Add("ללא חדר", typeof(string));
            }
            DataReut.Columns.Add("כללי", typeof(string));

            // Every column is marked read-only so the grid cannot edit the report values.
            SetColumnsReadOnly(DataReut.Columns);

            //add rows
            foreach (string itemName in collCatName)
            {
                //group by
                foreach (var t in CatalogHelper.GetCategoryNameGroupColl(reports, itemName))
                {
                    List<object> dRow = new List<object>();  //row initial
                    //loop for rooms rows
                    foreach (DataColumn col in DataReut.Columns)
                    {
                        // Each entry fills exactly one quantity cell among the room and no-room
                        // columns, and always fills the general column. With rooms A and B, an
                        // entry in B with Qty 2.5 and unit "m" gives id, name, code, "", "2.50 m",
                        // "2.50 m".
                        if (col.ColumnName.Equals("שם קטלוגי"))
                        {
                            dRow.Add(t.ItemCategoryName);
                        }
                        else if (col.ColumnName.Equals("קוד קטלוגי"))
                        {
                            dRow.Add(t.CatalogId);
                        }
                        else if (col.ColumnName.Equals("כללי"))
                        {
                            dRow.Add($"{String.Format("{0:0.00}", t.Qty)} " + t.UnitDekelValue);
                        }
                        else if (col.ColumnName.Equals("מזהה מופע"))
                        {
                            dRow.Add(t.InstId);
                        }
                        else if (col.ColumnName.Equals("ללא חדר"))
                        {
                            // An entry with a null or empty room name puts its quantity here.
                            // Entries that have a room leave this cell blank.
                            if (string.IsNullOrEmpty(t.Room_name))
                            {
                                dRow.Add($"{String.Format("{0:0.00}", t.Qty)} " + t.UnitDekelValue);
                            }
                            else
                            {
                                dRow.Add(string.Empty);
                            }
                        }
                        else if (string.Equals(t.Room_name, col.ColumnName))
                        {
                            dRow.Add($"{String.Format("{0:0.00}", t.Qty)} " + t.UnitDekelValue);
                        }
                        else
                        {
                            dRow.Add(string.Empty);
                        }
                    }
                    DataReut.Rows.Add(dRow.ToArray());
                }
            }
           
            // The grid is updated only when the work panel currently shown is the calculation
            // items view; otherwise only the table changes.
            BaseView v = HostApp.IHstApp.GetService<MainVM>().WorkPanelView;
            if (v is CalculateItemsView)
            {
                DataGrid x = (DataGrid)v.FindName("DataGrid_CalcItems");

                // The grid is set to null first, because assigning the same DefaultView again
                // would not regenerate columns for the changed column set.
                x.ItemsSource = null;
                x.ItemsSource = DataReut.DefaultView;

                x.Columns.ToList().ForEach(c => {
                    // Hides the instance-id column. Its value stays in each row for ShowElementCmd
                    // to read.
                    if (c.Header.ToString().Equals("מזהה מופע"))
                    {
                        c.Visibility = Visibility.Collapsed;
                    }
                    return;
                });
            }
        }

        private void SetColumnsReadOnly(DataColumnCollection c)
        {
            foreach (DataColumn item in c)
            {
                item.ReadOnly = true;
            }
        }
    }
}
