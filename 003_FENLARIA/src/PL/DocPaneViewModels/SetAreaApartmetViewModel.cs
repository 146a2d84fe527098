/*
 * Collects one apartment number from a dialog and writes it into every area passed to the
 * constructor, then saves them through the project service. The constructor takes its services
 * from HostApp and copies the given areas into an observable collection. SaveDataCommand only runs
 * when its parameter is a Window. It stamps Number onto each area according to the area's concrete
 * type and awaits the save. It shows a notification and logs if anything fails, and in every case
 * closes that window.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.DocPaneViewModels
{
    public class SetAreaApartmetViewModel : BasePageViewModel
    {
        #region Srvs
        private readonly IProjectService _projectService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private StatusManager _statusManager;
        #endregion

        #region Property
        /// <summary>
        /// Localized label text; the resource key comes from GetPropertyName(), so renaming this
        /// property changes which resource is looked up.
        /// </summary>
        public string AREA_APART_NUM_TEXT_ENTER_NUM { get => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName()); }

        private string _number; public string Number
        {
            get => _number;
            set
            {
                SetProperty(ref _number, value);
                OnPropertyChanged();
            }
        }

        private ObservableCollection<BaseAreaPM> _areas; public ObservableCollection<BaseAreaPM> Areas
        {
            get => _areas;
            set => SetProperty(ref _areas, value);
        }
        #endregion

        #region Commands Properties

        public ICommand SaveDataCommand { get; private set; }
        #endregion

        public SetAreaApartmetViewModel(ICollection<BaseAreaPM> areas)
        {
            _projectService = HostApp.GetSrv<IProjectService>();
            _applicationSettingsService = HostApp.GetSrv<IApplicationSettingsService>();
            _statusManager = HostApp.GetSrv<StatusManager>();
            // The caller's collection is copied, so adding or removing items here does not change
            // the caller's collection, but the area objects themselves are shared and are changed
            // in place on save.
            Areas = new ObservableCollection<BaseAreaPM>(areas);

            // The parameter is expected to be the dialog window; any other value makes the command
            // do nothing, including not saving and not closing.
            SaveDataCommand = new AsyncRelayCommand<object>(async (obj) =>
            {
                if (obj is System.Windows.Window window)
                {
                    try
                    {
                        // Areas of any other type keep their data unchanged but are still passed
                        // to the save below.
                        foreach (var area in Areas)
                        {
                            if (area is JerusalemAreaPM jerusalemArea)
                                jerusalemArea.Data.ApartmentNum = Number;

                            if (area is TelAvivAreaPM telAvivArea)
                                telAvivArea.Data.Apartment = Number;
                        }

                        // Service is switched off and loading on while the save runs, then both
                        // are restored in reverse order in finally, on success and on failure.
                        StatusManager.IsService = false;
                        StatusManager.IsLoading = true;
                        // The second argument is passed as false; its meaning lies with the
                        // project service.
                        await _projectService.SaveAreasData(Areas, false);
                    }
                    catch (Exception ex)
                    {
                        // A failure in the type checks, in the assignments or in the save all end
                        // up here; the user sees a localized message while the detailed text goes
                        // only to the log.
                        string msg = ResourceEmbeddedSrv.Instance.GetResource("AREA_UPDATE_ERR");
                        string error = ExceptionMsg.GetMsg(ex);

                        PageMngr.SetActivePage<NotificationPage>(msg);
                        LogSrv.Instance.Error(error);
                    }
                    finally
                    {
                        StatusManager.IsLoading = false;
                        StatusManager.IsService = true;
                        window.Close();
                    }
                }
            });
        }
    }
}
