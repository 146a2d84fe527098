/*
 * Backs a list of selected catalog entries with two commands. Closing runs the main view model's
 * ShowCatBrowserCmd with true. Choosing a Type row sends that row's catalog id and instance ids to
 * the IDataProvider service with the Type command. Both commands can always execute.
 */
using Autodesk.Revit.UI.Selection;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;
using RENTERIX.DL;

namespace RENTERIX.PL.ViewModels
{
    public class SelectedCatalogItemsVM : BaseVM
    {
        private ObservableCollection<SelectedCatalogItemM> _selectedCatalogItemMs = new ObservableCollection<SelectedCatalogItemM>();

        public ObservableCollection<SelectedCatalogItemM> SelectedCatalogItemMs
        {
            get
            {
                return _selectedCatalogItemMs;
            }
            set
            {
                SetProperty(ref _selectedCatalogItemMs, value, nameof(SelectedCatalogItemMs));
                OnPropertyChanged(nameof(SelectedCatalogItemMs));
            }
        }
        public RelayCommand CloseCmd { get; private set; }
        public RelayCommand<object> SelectedElementCmd { get; private set; }
        private void OnInitializeCmds()
        {
            CloseCmd = new RelayCommand(() => OnCloseCurWindow(), () => OnAllow());
            SelectedElementCmd = new RelayCommand<object>(a => OnSelectedElementCmd(a), a => OnSelectedElementAllow(a));
        }
        private void OnCloseCurWindow()
        {
            var mainwin = HostApp.IHstApp.GetService<MainVM>();
            mainwin.ShowCatBrowserCmd.Execute(true);
        }
        private bool OnAllow()
        {
            return true;
        }
        private void OnSelectedElementCmd(object a)
        {
            // The argument must be a SelectedCatalogItemM with a non-null Definition, since both
            // are dereferenced without checks.
            SelectedCatalogItemM cat = a as SelectedCatalogItemM;
            // Definition is matched case-insensitively. Type entries are sent with the Type
            // command, which writes the data on the elements' types.
            if (cat.Definition.Equals("Type", StringComparison.OrdinalIgnoreCase))
            {
                // The data provider is resolved from the host on each click, and the row's full
                // instance id list is sent with its catalog id.
                var datasrv = HostApp.IHstApp.GetService<IDataProvider>();
                datasrv.UpdateCatalogDataById(cat.Catalog_id, cat.Instance_Ids, RvtCmdType.Type);
            }
            else if (cat.Definition.Equals("Instance", StringComparison.OrdinalIgnoreCase))
            {

            }
        }

        private bool OnSelectedElementAllow(object a)
        {
            return true;
        }

        public SelectedCatalogItemsVM()
        {
            // Commands are built in the constructor because their properties have private setters
            // with no change notification, so they must exist before any binding reads them.
            OnInitializeCmds();
        }
    }
}
