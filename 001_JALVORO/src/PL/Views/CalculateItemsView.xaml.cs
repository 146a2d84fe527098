/*
 * Code-behind for data grids whose double-clicked rows are selected in Revit. Each double-click
 * handler first checks that the view model's current document matches MainVM.CurDocument. It then
 * acts only when the click lands inside a cell and exactly one row is selected, turning that row
 * into a list of element ids for IDataProvider.OnShowSelectedOnRevit. The handlers differ only in
 * the row type they expect: a DataRowView whose first column holds the id, a CommonCalcReportM
 * with one InstId, or a CalculateItemM carrying its own id list. Columns headed RelatedIdCache are
 * hidden while columns are generated.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENTERIX.DL;
using RENTERIX.PL.ViewModels;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;

namespace RENTERIX.PL.Views;

public partial class CalculateItemsView : BaseView
{
    public CalculateItemsView()
    {
        InitializeComponent();
    }
    private void dtaGrd_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
        // The test is on the exact type, so a subclass of DataGrid returns here without hiding
        // anything.
        if (sender.GetType() != typeof(DataGrid))
        {
            return;
        }
        (sender as DataGrid).Columns.ToList().ForEach(x =>
        {
            if (x.Header.ToString().Equals("RelatedIdCache"))
            {
                x.Visibility = System.Windows.Visibility.Collapsed;
            }
        });
    }
    /// <summary>
    /// In the XAML this handler is wired to DataGrid_CalcItems, whose rows are DataRowView.
    /// </summary>
    private void dtaGrd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // When the view model's document differs from MainVM.CurDocument, the user gets a warning
        // naming the active document and nothing is selected.
        if (HostApp.IHstApp.GetService<CalculateItemsVM>().CurDocument.IsEqual(MainVM.CurDocument) == false)
        {
            HostApp.IHstApp.GetService<IRvtDlgSrv>().Warning($"CurDocument unmatch![{MainVM.CurDocument.GetDocName()}]");
            return;
        }
        var instIdlist = new List<long>();
        var fieldInfo = e.MouseDevice.DirectlyOver;
        // Only a click whose directly hit element has a DataGridCell as its parent counts, so
        // double-clicks on headers, scrollbars or empty grid space do nothing.
        if (fieldInfo is not null && fieldInfo is FrameworkElement element && element.Parent is DataGridCell cell)
        {
            var dtaGrd = sender as DataGrid;
            if (dtaGrd is not null)
            {
                // With zero or several rows selected, nothing happens.
                if (dtaGrd.SelectedItems is not null && dtaGrd.SelectedItems.Count == 1)
                {
                    var selobj = dtaGrd.SelectedItem as DataRowView;
                    if (selobj is not null)
                    {
                        var row = selobj.Row; //System.Data.DataRow
                        // The first cell must be a string of digits, such as "12345"; a value of
                        // another type makes the cast throw, and non-numeric text makes long.Parse
                        // throw.
                        var objectId = long.Parse((string)row.ItemArray[0]);//Rvt Element instance id
                        instIdlist = new List<long> { objectId };
                        HostApp.IHstApp.GetService<IDataProvider>().OnShowSelectedOnRevit(instIdlist);
                        return;
                    }
                }
            }
        }
    }
    private void dtaGrdResult_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (HostApp.IHstApp.GetService<CalculateItemsVM>().CurDocument.IsEqual(MainVM.CurDocument) == false)
        {
            HostApp.IHstApp.GetService<IRvtDlgSrv>().Warning($"CurDocument unmatch![{MainVM.CurDocument.GetDocName()}]");
            return;
        }
        var instIdlist = new List<long>();
        var fieldInfo = e.MouseDevice.DirectlyOver;
        if (fieldInfo is not null && fieldInfo is FrameworkElement element && element.Parent is DataGridCell cell)
        {
            var dtaGrd = sender as DataGrid;
            if (dtaGrd is not null)
            {
                if (dtaGrd.SelectedItems is not null && dtaGrd.SelectedItems.Count == 1)
                {
                    // Each row here is a report item carrying one InstId, so the list sent holds a
                    // single id.
                    var selobj = dtaGrd.SelectedItem as CommonCalcReportM;
                    if (selobj is not null)
                    {
                        instIdlist = new List<long> { selobj.InstId };
                        HostApp.IHstApp.GetService<IDataProvider>().OnShowSelectedOnRevit(instIdlist);
                        return;
                    }
                }
            }
        }
    }
    private void dtaGrdReut_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (HostApp.IHstApp.GetService<CalculateItemsVM>().CurDocument.IsEqual(MainVM.CurDocument) == false)
        {
            HostApp.IHstApp.GetService<IRvtDlgSrv>().Warning($"CurDocument unmatch![{MainVM.CurDocument.GetDocName()}]");
            return;
        }
        var fieldInfo = e.MouseDevice.DirectlyOver;
        if (fieldInfo is not null && fieldInfo is FrameworkElement element && element.Parent is DataGridCell cell)
        {
            var dtaGrd = sender as DataGrid;
            if (dtaGrd is not null)
            {
                if (dtaGrd.SelectedItems is not null && dtaGrd.SelectedItems.Count == 1)
                {
                    // A CalculateItemM row brings its own InstanceList, so one double-click can
                    // select several elements at once.
                    var selobj = dtaGrd.SelectedItem as CalculateItemM;
                    if (selobj is not null)
                    {
                        HostApp.IHstApp.GetService<IDataProvider>().OnShowSelectedOnRevit(selobj.InstanceList);
                        return;
                    }
                }
            }
        }
    }
}
