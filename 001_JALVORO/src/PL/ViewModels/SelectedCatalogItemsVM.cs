/*
 * Lists selected catalog items and handles two commands on them. Closing resolves the shared
 * MainVM from the host's services and runs its catalog-browser command with the argument true.
 * Selecting an item acts only when its Definition equals "Category", ignoring case; the data
 * provider then updates catalog data for the item's Catalog_id and Instance_Ids with
 * RvtCmdType.Key. For any other definition, selecting does nothing.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using TCADCATCOM.PL.Models;
using TCADCATCOM.Utils;

namespace RENTERIX.PL.ViewModels
{
    public class SelectedCatalogItemsVM : BaseVM
    {
        #region Fields
        private ObservableCollection<SelectedCatalogItemM> _selectedCatalogItems = new();

        #endregion
        #region Constructs 
        public SelectedCatalogItemsVM()
        {
            CommandsInit();
        }
        #endregion
        
        #region Propeties
        public ObservableCollection<SelectedCatalogItemM> SelectedCatalogItemMs
        {
            get => _selectedCatalogItems; set
            {
                SetProperty(ref _selectedCatalogItems, value, nameof(SelectedCatalogItemMs));
                OnPropertyChanged(nameof(SelectedCatalogItemMs));
            }
        }

        #endregion

        #region Commands

        public RelayCommand CloseCmd { get; private set; } = null!;
        public RelayCommand<object?> SelectedElementCmd { get; private set; } = null!;

       

        private void CommandsInit()
        {
            CloseCmd = new(OnCloseCmdExecute, CanCloseCmdExecute);
            SelectedElementCmd = new(OnSelectedElementCmdExecute, CanSelectedElementCmdExecute);
        }

        

        private void OnCloseCmdExecute()
        {
            MainVM mvm = HostApp.IHstApp.GetService<MainVM>();
            // Passes true here, where the mapping dialog's close command passes null.
            mvm.ShowCatBrowserCmd.Execute(true);
        }

        private bool CanCloseCmdExecute()
        {
            return true;
        }

        private void OnSelectedElementCmdExecute(object? obj)
        {
            var selectedCatalogItemM = obj as SelectedCatalogItemM;
            if (selectedCatalogItemM.Definition.Equals("Category", StringComparison.OrdinalIgnoreCase)) {
                // The data provider is resolved from the host's services on each selection rather
                // than held in a field.
                HostApp.IHstApp.GetService<DL.IDataProvider>().UpdateCatalogDataById(selectedCatalogItemM.Catalog_id, selectedCatalogItemM.Instance_Ids, RvtCmdType.Key);

            }
        }

        private bool CanSelectedElementCmdExecute(object? obj)
        {
            return true;
        }

        #endregion
    }
}
