/*
 * Backs the application settings dialog by exposing the settings model, the catalog list with its
 * active entry and selected index, and commands bound by the view. Setting the active catalog
 * recomputes the selected index from the list. Deleting a catalog rebuilds the list and resets the
 * index. Conversion and web-update commands forward to the MainVM taken from the HostApp.IHstApp
 * service locator. Folder selection goes through the IRvtDlgSrv dialog service and writes into
 * AppSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using RENTERIX.DL;
using RENTERIX.SL;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;

namespace RENTERIX.PL.ViewModels
{
    public class AppSettingsVM : BaseDialogVM
    {
        ObservableCollection<CatalogInfoM> mCatalogInfoMColl = new ObservableCollection<CatalogInfoM>();
        CatalogInfoM mAciveCatalogInfo = new CatalogInfoM();
        AppSettingsM mAppSettings;

        public AppSettingsM AppSettings
        {
            get => mAppSettings;
            set
            {
                SetProperty(ref mAppSettings, value);
                OnPropertyChanged(nameof(AppSettings));
            }
        }

        public ObservableCollection<CatalogInfoM> CatalogInfoMColl
        {
            get => mCatalogInfoMColl;
            set
            {
                SetProperty(ref mCatalogInfoMColl, value);
                OnPropertyChanged(nameof(CatalogInfoMColl));
            }
        }

        public CatalogInfoM ActiveCatalogInfo
        {
            get => mAciveCatalogInfo;
            set
            {
                SetProperty(ref mAciveCatalogInfo, value);
                OnPropertyChanged(nameof(ActiveCatalogInfo));
                // Runs after the notification, so the index follows every change of active
                // catalog, including changes made from the view.
                SetActiveCatalogIndex();
            }
        }

        /// <summary>
        /// Scans the list by position and sets the index of the entry whose CatalogFullPath equals
        /// the active one's. With duplicate paths the last match wins, so paths [A, B, B] with
        /// active B give index 2. With no match, or a null active catalog, the index keeps its old
        /// value.
        /// </summary>
        void SetActiveCatalogIndex()
        {
            int count = 0;
            foreach (var item in CatalogInfoMColl.ToList())
            {
                if (ActiveCatalogInfo != null && item.CatalogFullPath.Equals(ActiveCatalogInfo.CatalogFullPath))
                {
                    ActiveCatalogSelectedIndex = count;
                }

                count++;
            }
        }


        int mActiveCatalogSelectedIndex;
        public int ActiveCatalogSelectedIndex
        {
            get => mActiveCatalogSelectedIndex;
            set
            {
                SetProperty(ref mActiveCatalogSelectedIndex, value);
                OnPropertyChanged(nameof(ActiveCatalogSelectedIndex));
            }
        }


        //Commands
        public RelayCommand DeleteCatalogCmd { get; private set; }
        public RelayCommand CatConvertFromXlsxToJsonCmd { get; private set; }
        public RelayCommand CatConvertFromXlsxToJsonWithSaveCmd { get; private set; }
        public RelayCommand SelectCatalogsRootPathCmd { get; private set; }
        public RelayCommand UpdateCatFromWebCmd { get; private set; }

        /// <summary>
        /// Read live from MainVM on each access, and no change notification is ever raised for it.
        /// </summary>
        public bool IsDebug => HostApp.IHstApp.GetService<MainVM>().IsDebug;

        void RelayCommands()
        {
            DeleteCatalogCmd = new RelayCommand(DeleteCatalog, canDeleteCatalog);
            CatConvertFromXlsxToJsonCmd = new RelayCommand(CatConvertFromXlsxToJson, canCatConvertFromXlsxToJson);
            CatConvertFromXlsxToJsonWithSaveCmd = new RelayCommand(CatConvertFromXlsxToJsonWithSave, canCatConvertFromXlsxToJsonWithSave);
            SelectCatalogsRootPathCmd = new RelayCommand(SelectCatalogsRootPath, canSelectCatalogsRootPath);
            UpdateCatFromWebCmd = new RelayCommand(UpdateCatFromWeb, () => true);
        }

        private void UpdateCatFromWeb()
        {
            // Passes true as the command parameter, and this dialog keeps no state of its own for
            // the update.
            HostApp.IHstApp.GetService<MainVM>().UpdateCatFromWebCmd.Execute(true);
        }


        private void DeleteCatalog()
        {
            IDataProvider iDataProvider = HostApp.IHstApp.GetService<IDataProvider>();

            if (ActiveCatalogInfo == null)
            {
                return;
            }

            // The catalog leaves the list only when the data provider reports success, so a failed
            // delete changes neither the list nor the index.
            if (iDataProvider.DeleteCatalog(ActiveCatalogInfo.Uid))
            {
                var catalogList = new List<CatalogInfoM>(CatalogInfoMColl.ToList());
                // Matching is by Uid ignoring case, so an entry that differs only in letter case
                // counts as the active one.
                var findCatalog = catalogList.Find(c => c.Uid.Equals(ActiveCatalogInfo.Uid, StringComparison.OrdinalIgnoreCase));
                if (catalogList.Remove(findCatalog))
                {
                    // Assigning a new collection instead of removing in place gives views bound to
                    // CatalogInfoMColl one property change for the whole list.
                    CatalogInfoMColl = new ObservableCollection<CatalogInfoM>(catalogList);

                    // Index 0 selects the first remaining catalog, and -1 means no selection once
                    // the list is empty. ActiveCatalogInfo itself is not reset here.
                    if (CatalogInfoMColl.Count > 0)
                    {
                        ActiveCatalogSelectedIndex = 0;
                    }
                    else
                    {
                        ActiveCatalogSelectedIndex = -1;
                    }
                }
            }
        }

        private bool canDeleteCatalog()
        {
            return true;
        }



        private void CatConvertFromXlsxToJson()
        {
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            // Forwards with a null parameter, unlike the save variant below, which passes true.
            mainVM.CatConvertFromXlsxToJsonCmd.Execute(null);
        }

        private bool canCatConvertFromXlsxToJson()
        {
            return true;
        }


        private void CatConvertFromXlsxToJsonWithSave()
        {
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            mainVM.CatConvertFromXlsxToJsonWithSaveCmd.Execute(true);
        }

        private bool canCatConvertFromXlsxToJsonWithSave()
        {
            return true;
        }


        // Select catalogs root path:
        private void SelectCatalogsRootPath()
        {
            IRvtDlgSrv selFolderDlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();

            //set path if its empty
            if (string.IsNullOrEmpty(AppSettings.CatalogsRootPath))
            {
                // The default root is the folder two levels above the add-in directory, plus
                // CATALOGS. For example, a current directory ...\a\b\c gives ...\a\CATALOGS.
                string catalogsRootPath = Path.Combine(new DirectoryInfo(HostApp.IHstApp.GetCurrentDir()).Parent.Parent.FullName, "CATALOGS");

                if (!Directory.Exists(catalogsRootPath))
                {
                    Directory.CreateDirectory(catalogsRootPath);
                }

                string folderPath = selFolderDlgSrv.SelectFolder(catalogsRootPath);
                // Whatever the dialog returns is stored without the existence check used in the
                // branch below.
                AppSettings.CatalogsRootPath = folderPath;
                return;
            }

            // A relative root is taken under the add-in's directory, as MainVM loads it. A
            // configured root that no longer exists makes the command do nothing, without
            // offering the dialog.
            var rootPath = Path.Combine(HostApp.IHstApp.GetCurrentDir(), AppSettings.CatalogsRootPath);
            // Path.Combine returns the configured root unchanged when it is absolute, so both
            // absolute and relative settings resolve here.
            if (!Directory.Exists(rootPath))
            {
                return;
            }

            var folderPath2 = selFolderDlgSrv.SelectFolder(rootPath);

            // A dialog result that is not an existing directory leaves the setting as it was.
            if (!Directory.Exists(folderPath2))
            {
                return;
            }

            AppSettings.CatalogsRootPath = folderPath2;
        }


        private bool canSelectCatalogsRootPath()
        {
            return true;
        }

        /// <summary>
        /// The base constructor runs first and creates the OK and close commands. The model then
        /// goes straight into the field, so no change notification is raised, and after that this
        /// class creates its own commands.
        /// </summary>
        public AppSettingsVM(AppSettingsM model)
        {
            mAppSettings = model;
            RelayCommands();
        }
    }
}
