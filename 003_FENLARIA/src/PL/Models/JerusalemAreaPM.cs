/*
 * Presents one Jerusalem-municipality area, exposing fields of its attached data object through
 * base-class overrides. Setting Data moves the change subscription from the old data object to the
 * new one, so edits to the data reach OnDataPropertyChanged. OpenSettings2 and SetMuniCodeByName
 * change usage types and persist each area through ProjectService.SaveAreaData. IsMatchFilter and
 * GetSortKey read the user-interface settings to decide which codes and names take part in search
 * and ordering.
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
    public class JerusalemAreaPM : BaseAreaPM
    {
        private JerusalemAreaDataPM _Data;

        /// <summary>
        /// Text comes from the usage type's ToString; for a MuniCodePM with Code 101 and Name
        /// "Office" this is "101 - Office". It is null while Data or the usage type is unset.
        /// </summary>
        public override string CodeNew => Data?.UsageTypeNew?.ToString();


        public override string CodePrev => Data?.UsageTypePrev?.ToString();

        /// <summary>
        /// Numeric overrides fall back to 0 when no data object is attached.
        /// </summary>
        public override double AreaByUser => Data?.AreaByUser ?? 0;

        public override double Height_1 => Data?.Height_1 ?? 0;

        public override double Height_2 => Data?.Height_2 ?? 0;

        public override string AppartmentNum => Data?.ApartmentNum;
        /// <summary>
        /// The parent is cast directly, so it must be a JerusalemAreaPlanPM or null; a null parent
        /// or building name gives an empty string.
        /// </summary>
        public override string BuildingName => ((JerusalemAreaPlanPM)Parent)?.Data?.BuildingName ?? "";

        public JerusalemAreaDataPM Data
        {
            get => _Data;
            set
            {
                // The handler is detached before the field is replaced, because afterwards the old
                // reference is lost and the old data object would keep notifying this area.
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
        /// Swaps new and previous usage types on every selected area inside one transaction group.
        /// Being async void, it catches its own exceptions, since the caller cannot await it.
        /// </summary>
        public override async void OpenSettings2(object obj)
        {
            try
            {
                var selectedItems = this.GetSelectedItems<JerusalemAreaPM>();
                // The affected elements are selected in the view before any change is made.
                await ViewsManager.SelectElements(selectedItems.Select(x => x.Id).ToList());

                // Progress is sized to the item count and advanced once per saved item.
                StatusManager.StartLong(selectedItems.Count, true);
                TransactionHelper transactionHelper = new();
                await transactionHelper.UsingTransactionGroupAsync(ResourceEmbeddedSrv.Instance.GetResource("SwitchUsage"), async () =>
                {
                    foreach (var item in selectedItems)
                    {
                        // Both values are read before either is written; for New A and Prev B the
                        // result is New B and Prev A, and a second run restores the original.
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
                // On failure the loading and service flags are cleared here, while StopLong in the
                // finally block runs on success and failure alike.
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
        /// Collects every selected Jerusalem area under the active project; when none is selected,
        /// the result holds only this area, so it is never empty.
        /// </summary>
        public ObservableCollection<JerusalemAreaPM> GetSelectedJerusalemAreas()
        {
            IApplicationDialogsService dlgSrv = HostApp.GetSrv<IApplicationDialogsService>();
            ObservableCollection<JerusalemAreaPM> selectedItems = new(InheritanceHelper.GetAllChildren<JerusalemAreaPM>(HostApp.GetSrv<IProjectService>().ActiveProject).Where(x => x.IsSelected).ToList());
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
                // The lookup uses the area's Name within the Jerusalem code set; a null result
                // leaves the current new usage type unchanged.
                MuniCodePM muniCode = ProjectService.GetMuniCodeByName(Name, MUNI_TYPE.JERUSALEM);
                if (muniCode is not null)
                {
                    Data.UsageTypeNew = muniCode;
                }
                // The save runs whether or not a code was found.
                await ProjectService.SaveAreaData(this);
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }
        }

        /// <summary>
        /// Extends the base match with searches on new and previous codes and type names. Each
        /// extra match needs a non-blank search and its display flag turned on in the naming
        /// settings.
        /// </summary>
        public override bool IsMatchFilter(string search)
        {
            bool isMatch = base.IsMatchFilter(search);

            // Matching is a case-insensitive substring test, so Code 101 matches "10". The "==
            // true" turns a null from a missing Data or usage type into false.
            bool filterMatchNewCode = !string.IsNullOrWhiteSpace(search) && ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaCodeNumberNew && Data?.UsageTypeNew?.Code.ToString().ToLower().Contains(search.ToLower()) == true;
            bool filterMatchNewName = !string.IsNullOrWhiteSpace(search) && ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaTypeNameNew && Data?.UsageTypeNew?.Name?.ToLower().Contains(search.ToLower()) == true;
            bool filterMatchOldCode = !string.IsNullOrWhiteSpace(search) && ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaCodeNumberOld && Data?.UsageTypePrev?.Code.ToString().ToLower().Contains(search.ToLower()) == true;
            bool filterMatchOldName = !string.IsNullOrWhiteSpace(search) && ApplicationSettingsService.ApplicationSettings.UserInterfaceSettings.AreaNamingStructure.IsShowAreaTypeNameOld && Data?.UsageTypePrev?.Name?.ToLower().Contains(search.ToLower()) == true;
            // Parents are expanded only when one of the four extra fields matched, so the hit is
            // visible in the tree.
            if (filterMatchNewCode || filterMatchNewName || filterMatchOldCode || filterMatchOldName)
            {
                ExpandAllParents(this);
            }

            // The result is stored in IsFiltered as well as returned.
            return IsFiltered = isMatch || filterMatchNewCode || filterMatchNewName || filterMatchOldCode || filterMatchOldName;
        }

        /// <summary>
        /// The key's type follows the AreaSortBy setting: the code choices give the Code, the name
        /// and type choices give strings, and missing data gives null. Unlisted settings sort by
        /// Name.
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
