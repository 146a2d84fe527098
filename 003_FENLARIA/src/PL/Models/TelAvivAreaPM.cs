/*
 * Presents one Tel Aviv-municipality area, surfacing fields of its data object through base-class
 * overrides. Assigning Data shifts the PropertyChanged subscription from the previous data object
 * to the new one. OpenSettings2 and SetMuniCodeByName rewrite usage types and save each area
 * through ProjectService.SaveAreaData. Search and sort choices come from the user-interface
 * settings through IsMatchFilter and GetSortKey.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.PL.Helpers;
using FENLARIA.SL;

namespace FENLARIA.PL.Models
{
    public class TelAvivAreaPM : BaseAreaPM
    {
        private TelAvivAreaDataPM _Data;

        /// <summary>
        /// Both codes use the usage type's ToString, giving "Code - Name", or just the name when
        /// Code is 0; null when nothing is attached.
        /// </summary>
        public override string CodeNew => Data?.UsageTypeNew?.ToString();
        public override string CodePrev => Data?.UsageTypePrev?.ToString();

        /// <summary>
        /// Numbers fall back to 0 and strings to null when Data is missing.
        /// </summary>
        public override double AreaIdNum => Data?.AreaIdNum ?? 0;
        public override string Apartment => Data?.Apartment;
        public override double Height => Data?.Height ?? 0;
        public override string Heter => Data?.Heter;

        /// <summary>
        /// Parent must be a TelAvivAreaPlanPM or null for this direct cast; a missing parent or
        /// building number yields an empty string.
        /// </summary>
        public override string BuildingNumber => ((TelAvivAreaPlanPM)Parent)?.Data?.BuildingNum ?? "";

        public TelAvivAreaDataPM Data
        {
            get => _Data;
            set
            {
                // Unsubscribing before SetProperty keeps a replaced data object from still raising
                // this area's handler.
                if (_Data is not null)
                {
                    _Data.PropertyChanged -= OnDataPropertyChanged;
                }
                SetProperty(ref _Data, value);
                OnPropertyChanged(nameof(Data));
                if (_Data is not null)
                {
                    _Data.PropertyChanged += OnDataPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Exchanges new and previous usage types for all selected areas in one named transaction
        /// group, saving each one. Exceptions are handled inside because an async void method
        /// cannot be awaited.
        /// </summary>
        public override async void OpenSettings2(object obj)
        {
            try
            {
                var selectedItems = this.GetSelectedItems<TelAvivAreaPM>();
                await ViewsManager.SelectElements(selectedItems.Select(x => x.Id).ToList());

                // The long-running status counts one step per item.
                StatusManager.StartLong(selectedItems.Count, true);
                TransactionHelper transactionHelper = new();
                await transactionHelper.UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("SwitchUsage"), async () =>
                {
                    foreach (var item in selectedItems)
                    {
                        // Reading both values first makes this a true swap; applying it twice
                        // returns to the start.
                        var UsageTypeNew = item.Data.UsageTypeNew;
                        var UsageTypePrev = item.Data.UsageTypePrev;
                        item.Data.UsageTypeNew = UsageTypePrev;
                        item.Data.UsageTypePrev = UsageTypeNew;
                        await ProjectService.SaveAreaData(item);
                        StatusManager.UpdateProgress();
                    }
                });
            }
            catch (Exception r)
            {
                // The error path resets the loading and service flags before writing the error;
                // StopLong still runs in finally.
                StatusManager.IsLoading = false;
                StatusManager.IsService = false;
                WriteError(r);
            }
            finally
            {
                StatusManager.StopLong();
            }
        }

        /// <summary>
        /// Returns the selected Tel Aviv areas in the active project, or a list holding just this
        /// area when nothing is selected.
        /// </summary>
        public ObservableCollection<TelAvivAreaPM> GetSelectedTelAvivAreas()
        {
            IApplicationDialogsService dlgSrv = HostApp.GetSrv<IApplicationDialogsService>();
            ObservableCollection<TelAvivAreaPM> selectedItems = new(InheritanceHelper.GetAllChildren<TelAvivAreaPM>(HostApp.GetSrv<IProjectService>().ActiveProject).Where(x => x.IsSelected).ToList());
            if (selectedItems.Count < 1)
            {
                selectedItems = new() { this };
            }
            return selectedItems;
        }

        public async override Task SetMuniCodeByName()
        {
            try
            {
                // Looks up a code matching the area Name in the Tel Aviv set; without a match the
                // current new usage type stays.
                MuniCodePM muniCode = ProjectService.GetMuniCodeByName(Name, MUNI_TYPE.TEL_AVIV);
                if (muniCode is not null)
                {
                    Data.UsageTypeNew = muniCode;
                }
                // Saving happens even when no code matched.
                await ProjectService.SaveAreaData(this);
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }
        }

        /// <summary>
        /// Adds code and type-name matches to the base filter, each gated by a non-blank search and
        /// its naming display flag.
        /// </summary>
        public override bool IsMatchFilter(string search)
        {
            bool isMatch = base.IsMatchFilter(search);

            // Interpolation turns a missing code into an empty string, which never contains a
            // non-blank search; Code 205 matches "20".
            bool filterMatchNewCode = !string.IsNullOrWhiteSpace(search) && ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaCodeNumberNew && $"{Data?.UsageTypeNew?.Code}".ToLower().Contains(search.ToLower());
            // Name tests are case-insensitive, and "== true" maps a null chain to false.
            bool filterMatchNewName = !string.IsNullOrWhiteSpace(search) && ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaTypeNameNew && Data?.UsageTypeNew?.Name?.ToLower().Contains(search.ToLower()) == true;
            bool filterMatchOldCode = !string.IsNullOrWhiteSpace(search) && ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaCodeNumberOld && $"{Data?.UsageTypePrev?.Code}".ToLower().Contains(search.ToLower());
            bool filterMatchOldName = !string.IsNullOrWhiteSpace(search) && ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaTypeNameOld && Data?.UsageTypePrev?.Name?.ToLower().Contains(search.ToLower()) == true;
            // Only the four extra matches trigger expanding the parent chain.
            if (filterMatchNewCode || filterMatchNewName || filterMatchOldCode || filterMatchOldName)
            {
                ExpandAllParents(this);
            }

            // IsFiltered receives the combined result, which is also returned.
            return IsFiltered = isMatch || filterMatchNewCode || filterMatchNewName || filterMatchOldCode || filterMatchOldName;
        }

        /// <summary>
        /// Picks the sort value from AreaSortBy: Code values for the code choices, strings for name
        /// and type, Number for NUMBER, and Name otherwise; a missing usage type gives null.
        /// </summary>
        public override object GetSortKey()
        {
            AREA_NAME_STRUCTURE key = ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaSortBy;
            return key switch
            {
                AREA_NAME_STRUCTURE.CODE_NEW => Data?.UsageTypeNew?.Code,
                AREA_NAME_STRUCTURE.CODE_OLD => Data?.UsageTypePrev?.Code,
                AREA_NAME_STRUCTURE.NAME => Name,
                AREA_NAME_STRUCTURE.TYPE_NEW => Data?.UsageTypeNew?.Name,
                AREA_NAME_STRUCTURE.TYPE_OLD => Data?.UsageTypePrev?.Name,
                AREA_NAME_STRUCTURE.NUMBER => Number,
                _ => Name
            };
        }
    }
}
