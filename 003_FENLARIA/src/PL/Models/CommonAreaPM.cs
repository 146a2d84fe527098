/*
 * Area tree node that shows and edits a common area's data. It exposes codes, area and asset from
 * Data, and the building number from its parent plan. It swaps usage types in bulk across selected
 * areas. It matches search text against the codes and names that settings make visible, and picks
 * a sort key from the sort setting.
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
    /// <summary>
    /// Common Area Project Model
    /// </summary>
    public class CommonAreaPM : BaseAreaPM
    {
        #region Public Properties
        public override string CodeNew => Data?.UsageTypeNew?.ToString();
        public override string CodePrev => Data?.UsageTypePrev?.ToString();
        public override double AreaByUser => this.Data?.AreaByUser ?? 0D;
        public override string Asset => Data?.Asset;
        public override string BuildingNumber
        {
            get
            {
                // Parent is cast directly to a plan model; a null parent or missing data gives an
                // empty string.
                return ((CommonAreaPlanPM)this.Parent)?.Data?.BuildingNum ?? "";
            }
        }
        /// <summary>
        /// Area Data
        /// </summary>
        private CommonAreaDataPM _data;
        public CommonAreaDataPM Data
        {
            get => _data;
            set
            {
                // Unhooks the old Data before replacing it, so only the current instance drives
                // OnDataPropertyChanged.
                if (_data != null)
                {
                    _data.PropertyChanged -= OnDataPropertyChanged;
                }
                SetProperty(ref _data, value);
                OnPropertyChanged(nameof(Data));
                if (_data != null)
                {
                    _data.PropertyChanged += OnDataPropertyChanged;
                }
            }
        }

        #endregion

        #region Public Methods

        #region Commands

        /// <summary>
        /// Same swap-and-save flow as the second common-area kind, but over selected CommonAreaPM
        /// items.
        /// </summary>
        public override async void OpenSettings2(object obj)
        {
            try
            {
                ObservableCollection<CommonAreaPM> selectedItems = this.GetSelectedItems<CommonAreaPM>();

                await ViewsManager.SelectElements(selectedItems.Select(x => x.Id).ToList());
                StatusManager.StartLong(selectedItems.Count, true);

                //Запуск транзакции
                await new TransactionHelper().UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource(FENLARIA.ResourceStrings._40548), async () =>
                {
                    foreach (CommonAreaPM item in selectedItems)
                    {
                        // Values are captured before writing so the exchange is lossless. Each
                        // save follows its own item's swap.
                        MuniCodePM temp = item.Data.UsageTypeNew;
                        MuniCodePM temp2 = item.Data.UsageTypePrev;
                        item.Data.UsageTypeNew = temp2;
                        item.Data.UsageTypePrev = temp;
                        await ProjectService.SaveAreaData(item);
                        StatusManager.UpdateProgress();
                    };
                });
            }
            catch (Exception ex)
            {
                StatusManager.IsLoading = false;
                StatusManager.IsService = false;
                WriteError(ex);
            }
            finally
            {
                StatusManager.StopLong();
            }
        }

        /// <summary>
        /// Scans every CommonAreaPM under the active project for selected ones. When none are
        /// selected, it falls back to a one-item collection holding this area.
        /// </summary>
        public ObservableCollection<CommonAreaPM> GetSelectedCommonAreas()
        {
            IApplicationDialogsService dialogsService = HostApp.GetSrv<IApplicationDialogsService>();
            
            ObservableCollection<CommonAreaPM> pms = new ObservableCollection<CommonAreaPM>(
                        InheritanceHelper.GetAllChildren<CommonAreaPM>(HostApp.GetSrv<IProjectService>().ActiveProject)
                        .Where(x => x.IsSelected).ToList());

            if (pms.Count < 1)
            {
                pms = new ObservableCollection<CommonAreaPM>() { this };
            }
            return pms;
        }

        #endregion

        public override async Task SetMuniCodeByName()
        {
            try
            {
                // Uses the COMMON code type. Save still happens when no code matches.
                MuniCodePM muniCode = ProjectService.GetMuniCodeByName(this.Name, MUNI_TYPE.COMMON);
                if (muniCode != null)
                {
                    this.Data.UsageTypeNew = muniCode;
                }
                await ProjectService.SaveAreaData(this);
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }
        }
        public override bool IsMatchFilter(string search)
        {
            bool matchBase = base.IsMatchFilter(search);
            // Each of the four checks needs non-blank search text, its display setting turned on,
            // and a case-insensitive substring hit on the code (as text) or name. A null Data or
            // usage type yields false through the == true comparison.
            bool matchNumberNew = !string.IsNullOrWhiteSpace(search) &&
                ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaCodeNumberNew &&
                this.Data?.UsageTypeNew?.Code.ToString().ToLower().Contains(search.ToLower()) == true;


            bool matchNameNew = !string.IsNullOrWhiteSpace(search) &&
                ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaTypeNameNew &&
                this.Data?.UsageTypeNew?.Name?.ToLower().Contains(search.ToLower()) == true;

            bool matchNumberOld = !string.IsNullOrWhiteSpace(search) &&
                ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaCodeNumberOld &&
                this.Data?.UsageTypePrev?.Code.ToString().ToLower().Contains(search.ToLower()) == true;

            bool matchNameOld = !string.IsNullOrWhiteSpace(search) &&
                ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaTypeNameOld &&
                this.Data?.UsageTypePrev?.Name?.ToLower().Contains(search.ToLower()) == true;

            // Parents expand only for hits on these code or name fields; a base-only match leaves
            // the tree as it is.
            if (matchNumberNew || matchNameNew || matchNumberOld || matchNameOld)
            {
                this.ExpandAllParents(this);
            }
            // Stored in IsFiltered as well as returned, so later reads reflect the last search.
            IsFiltered = matchBase || matchNumberNew || matchNameNew || matchNumberOld || matchNameOld;
            return IsFiltered;
        }

        public override object GetSortKey()
        {
            // Values outside the listed settings fall back to sorting by Name. Code fields give
            // null when Data or the usage type is missing.
            return ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaSortBy switch
            {
                AREA_NAME_STRUCTURE.CODE_NEW => Data?.UsageTypeNew?.Code,
                AREA_NAME_STRUCTURE.CODE_OLD => Data?.UsageTypePrev?.Code,
                AREA_NAME_STRUCTURE.NAME => this.Name,
                AREA_NAME_STRUCTURE.TYPE_NEW => Data?.UsageTypeNew?.Name,
                AREA_NAME_STRUCTURE.TYPE_OLD => Data?.UsageTypePrev?.Name,
                AREA_NAME_STRUCTURE.NUMBER => this.Number,
                _ => Name
            };
        }

        #endregion
    }
}
