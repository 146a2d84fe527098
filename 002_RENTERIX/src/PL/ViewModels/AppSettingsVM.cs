/*
 * Backs the application settings dialog by wrapping an AppSettingsM model, the catalog list and
 * the active catalog, and it keeps a combo box index in step with the active catalog's path. One
 * command picks the catalogs root folder through the host's dialog service and writes it into the
 * model. The other forwards a web catalog update to the MainVM resolved from the host. Both
 * commands exist only after the constructor has run InitializeCommands.
 */
using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.Input;

using TCADCATCOM;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;

namespace RENTERIX.PL.ViewModels
{
    public class AppSettingsVM : BaseDialogVM
    {
        #region PROPERTIES        
        private AppSettingsM _appSettings;
        public AppSettingsM AppSettings
        {
            get => _appSettings;
            set
            {
                SetProperty(ref _appSettings, value, nameof(AppSettings));
                OnPropertyChanged(nameof(AppSettings));
            }
        }

        private ObservableCollection<CatalogInfoM> _catalogInfoMColl = new ObservableCollection<CatalogInfoM>();
        public ObservableCollection<CatalogInfoM> CatalogInfoMColl
        {
            get => _catalogInfoMColl;
            set
            {
                SetProperty(ref _catalogInfoMColl, value, nameof(CatalogInfoMColl));
                OnPropertyChanged(nameof(CatalogInfoMColl));
            }
        }
        private CatalogInfoM _activeCatalogInfo = new CatalogInfoM();
        public CatalogInfoM ActiveCatalogInfo
        {
            get => _activeCatalogInfo;
            set
            {
                SetProperty(ref _activeCatalogInfo, value, nameof(ActiveCatalogInfo));
                OnPropertyChanged(nameof(ActiveCatalogInfo));
                // Setting the active catalog also recomputes the combo box index, so a view bound
                // to ActiveCatalogSelectedIndex follows the new catalog.
                DefineIndexInComboBox();
            }
        }

        
        /// <summary>
        /// Scans the catalog list by full path. If several entries share the path, the last one
        /// wins; if none matches, the index keeps its previous value. Example: with paths A, B, C
        /// and active B, the index becomes 1.
        /// </summary>
        private void DefineIndexInComboBox()
        {
            var index = 0;
            foreach (var info in CatalogInfoMColl.ToList())
            {
                if (info.CatalogFullPath.Equals(ActiveCatalogInfo.CatalogFullPath))
                {
                    ActiveCatalogSelectedIndex = index;
                }
                index++;
            }
        }

        /// <summary>
        /// Read from the MainVM service on each access rather than stored here.
        /// </summary>
        public bool IsDebug => HostApp.IHstApp.GetService<MainVM>().IsDebug;

        private int _activeCatalogSelectedIndex;
        public int ActiveCatalogSelectedIndex
        {
            get => _activeCatalogSelectedIndex;
            set
            {
                SetProperty(ref _activeCatalogSelectedIndex, value, nameof(ActiveCatalogSelectedIndex));
                OnPropertyChanged(nameof(ActiveCatalogSelectedIndex));
            }
        }
        #endregion

        #region COMMANDS DEFINITION

        public RelayCommand SelectCatalogsRootPathCmd { get; private set; }
        public RelayCommand UpdateCatFromWebCmd { get; private set;}

        private void InitializeCommands()
        {
            SelectCatalogsRootPathCmd = new RelayCommand(SelectCatalogsRootPath, SelectCatalogsRootPath_CanExecute);
            UpdateCatFromWebCmd = new RelayCommand(UpdateCatFromWeb, UpdateCatFromWeb_CanExecute);
        }

        private void SelectCatalogsRootPath()
        {
            var srv = HostApp.IHstApp.GetService<IRvtDlgSrv>();
            // With no root path yet, the dialog opens on a PRJDATA folder two directory levels
            // above the host's current directory, which is created first if needed. Whatever the
            // dialog returns is stored.
            if (string.IsNullOrEmpty(AppSettings.CatalogsRootPath))
            {
                
                var projectDataDir = Path.Combine(new DirectoryInfo(HostApp.IHstApp.GetCurrentDir()).Parent.Parent.FullName, "PRJDATA");
                if (!Directory.Exists(projectDataDir)) Directory.CreateDirectory(projectDataDir);
                var res = srv.SelectFolder(projectDataDir);
                AppSettings.CatalogsRootPath = res;
            }
            else
            {
                // With a stored path, nothing happens if that folder no longer exists. The result
                // replaces the stored path only when it names an existing directory, so an empty
                // result keeps the old value.
                if (!Directory.Exists(AppSettings.CatalogsRootPath)) return;
                var res = srv.SelectFolder(AppSettings.CatalogsRootPath);
                if (!Directory.Exists(res)) return;
                AppSettings.CatalogsRootPath = res;
            }
        }

        private bool SelectCatalogsRootPath_CanExecute()
        {
            return true;
        }

        private void UpdateCatFromWeb()
        {
            var vm = HostApp.IHstApp.GetService<MainVM>();     
            // Runs MainVM's own update command with true as its parameter.
            vm.UpdateCatFromWebCmd.Execute(true);            
        }

        private bool UpdateCatFromWeb_CanExecute()
        {            
            return true;
        }

        #endregion

        #region CONSTRUCTORS        
        public AppSettingsVM(AppSettingsM model)
        {
            // Assigned to the field directly, so construction raises no change notification and
            // does not recompute the combo index.
            _appSettings = model;
            InitializeCommands();
        }
        #endregion
    }
}
