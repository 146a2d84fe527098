/*
 * Code-behind for a view that shows calculation report data in DataGrids and lets the user pick
 * the matching elements in Revit by double-clicking a row. Each double-click handler first checks
 * that the document held by CalculateItemsVM is the main view model's current document, and only
 * then passes the row's instance ids to the data provider's OnShowSelectedOnRevit. The three
 * handlers differ only in what a row is bound to: a DataRowView, a CommonCalcReportM or a
 * CalculateItemM. Helper methods pull distinct room and item category names out of report rows and
 * make DataTable columns read-only.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Extensions.DependencyInjection;

using TCADCATCOM.PL.Models;
using RENTERIX.PL.ViewModels;

namespace RENTERIX.PL.Views
{
    /// <summary> Логика взаимодействия для CalculateItemsView.xaml </summary>
    public partial class CalculateItemsView : BaseView
    {
        #region Constructors

        public CalculateItemsView()
        {
            InitializeComponent();
        }

        #endregion

        #region Events Handlers

        private void ThisCalc_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        #endregion

        #region Private Methods

        /// <summary> Создает перечень помещений из перечня объектов отчета Начало </summary>
        /// <param name="reportData"> Данные отчета </param>
        private List<string> GetunicRoomNamesFromReportData(List<CommonCalcReportM> reportData)
        {
            List<string> uniqueRooms = new List<string>();

            // GroupBy keeps keys in first-seen order and merges duplicates, so rooms "A", "B",
            // "A", "" give groups "A", "B", "".
            List<IGrouping<string, CommonCalcReportM>> grp = reportData.GroupBy(x => x.Room_name).ToList();

            foreach (var item in grp)
            {
                // Null or empty room names are dropped, so the example above returns just "A" and
                // "B".
                if (!string.IsNullOrEmpty(item.Key))
                {
                    uniqueRooms.Add(item.Key);
                }
            }

            return uniqueRooms;
        }
        /// <summary> Делает все колонки таблицы таблицы данных доступными только для чтения </summary>
        /// <param name="colSet"> коллекция колонок </param>
        private void SetColsReadOnly(DataColumnCollection colSet)
        {
            // Sets every column of the collection to read-only, so edits through a bound grid are
            // refused at the DataTable level.
            foreach (DataColumn col in colSet) col.ReadOnly = true;
        }

        private List<string> GetUnicIemCatNamesFromReportData(List<CommonCalcReportM> reportData)
        {
            List<string> uniqueRooms = new List<string>();

            // Unlike the room version, this keeps every distinct category key, including a null or
            // empty one.
            List<IGrouping<string, CommonCalcReportM>> grp = reportData.GroupBy(x => x.ItemCategoryName).ToList();

            foreach (var item in grp)
            {
                uniqueRooms.Add(item.Key);
            }

            return uniqueRooms;
        }

        private void GrdReportRes_AutoGeneratingColumn(object sender
            , DataGridAutoGeneratingColumnEventArgs e)
        {
            // This is an exact type match, so a control derived from DataGrid returns here too.
            if (sender.GetType() != typeof(DataGrid)) return;

            DataGrid dtGrd = sender as DataGrid;

            List<DataGridColumn> listCols = dtGrd.Columns.ToList();

            listCols.ForEach(x =>
            {
                // Hides every column already in the grid whose header text is exactly "InstId", so
                // the id stays in the data but is not shown.
                if (x.Header.ToString().Equals("InstId")) x.Visibility = System.Windows.Visibility.Collapsed;
            });
        }

        private void DtGrdIitemList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CalculateItemsVM calcIemsVm = HostApp.IHstApp.GetService<CalculateItemsVM>();

            // A selection request is only sent for the document this view was calculated for;
            // otherwise the user is warned with the active document's name and nothing is
            // selected.
            if (!calcIemsVm.CurDocument.IsEqual(MainVM.CurDocument))
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.IRvtDlgSrv>()
                    .Warning(string.Format("Активным является чужой документ. '{0}'", MainVM.CurDocument.GetDocName()));
                return;
            }

            List<long> instIds = new List<long>();

            IInputElement ptEl = e.MouseDevice.DirectlyOver;

            if (ptEl != null && ptEl is FrameworkElement)
            {
                // Requires the double-clicked element to sit directly inside a DataGridCell, so
                // clicks on headers or empty grid space are ignored.
                if (((FrameworkElement)ptEl).Parent is DataGridCell)
                {
                    DataGrid dtgrd = sender as DataGrid;

                    // Acts only when exactly one row is selected.
                    if (dtgrd is not null && dtgrd.SelectedItems is not null && dtgrd.SelectedItems.Count == 1)
                    {
                        var itm = dtgrd.SelectedItem as DataRowView;
                        if (itm is not null)
                        {
                            // The first field of the row must be a string holding a whole number,
                            // for example "12345" becomes 12345; a non-string value fails the cast
                            // and non-numeric text makes long.Parse throw.
                            instIds = new List<long>() { long.Parse((string)itm.Row.ItemArray[0]) };
                            HostApp.IHstApp.GetService<DL.IDataProvider>().OnShowSelectedOnRevit(instIds);
                        }
                    }
                }
            }
        }

        private void DtGrdIitemResult_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CalculateItemsVM calcIemsVm = HostApp.IHstApp.GetService<CalculateItemsVM>();

            if (!calcIemsVm.CurDocument.IsEqual(MainVM.CurDocument))
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.IRvtDlgSrv>()
                    .Warning(string.Format("Активным является чужой документ. '{0}'", MainVM.CurDocument.GetDocName()));
                return;
            }

            List<long> instIds = new List<long>();

            IInputElement ptEl = e.MouseDevice.DirectlyOver;

            if (ptEl != null && ptEl is FrameworkElement)
            {
                if (((FrameworkElement)ptEl).Parent is DataGridCell)
                {
                    DataGrid dtgrd = sender as DataGrid;

                    if (dtgrd is not null && dtgrd.SelectedItems is not null && dtgrd.SelectedItems.Count == 1)
                    {
                        CommonCalcReportM itm = dtgrd.SelectedItem as CommonCalcReportM;
                        if (itm is not null)
                        {
                            // Here rows are report models, so the id comes straight from InstId
                            // with no parsing.
                            instIds = new List<long>() { itm.InstId };
                            HostApp.IHstApp.GetService<DL.IDataProvider>().OnShowSelectedOnRevit(instIds);
                        }
                    }
                }
            }
        }

        private void DtGrdIitemResult_MouseDoubleClickGr(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CalculateItemsVM calcIemsVm = HostApp.IHstApp.GetService<CalculateItemsVM>();

            if (!calcIemsVm.CurDocument.IsEqual(MainVM.CurDocument))
            {
                HostApp.IHstApp.GetService<TCADCATCOM.SL.IRvtDlgSrv>()
                    .Warning(string.Format("Активным является чужой документ. '{0}'", MainVM.CurDocument.GetDocName()));
                return;
            }

            IInputElement ptEl = e.MouseDevice.DirectlyOver;

            if (ptEl != null && ptEl is FrameworkElement)
            {
                if (((FrameworkElement)ptEl).Parent is DataGridCell)
                {
                    DataGrid dtgrd = sender as DataGrid;

                    if (dtgrd is not null && dtgrd.SelectedItems is not null && dtgrd.SelectedItems.Count == 1)
                    {
                        CalculateItemM itm = dtgrd.SelectedItem as CalculateItemM;
                        if (itm is not null)
                        {
                            // A grouped item row sends its whole InstanceList, so every instance
                            // counted in that row is selected at once.
                            HostApp.IHstApp.GetService<DL.IDataProvider>().OnShowSelectedOnRevit(itm.InstanceList);
                        }
                    }
                }
            }
        }
        #endregion

    }
}
