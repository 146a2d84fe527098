/*
 * Edits usage codes and municipal fields for a group of selected areas at once. When the page
 * loads, GetCodes uses the first selected area's type to fetch that municipality's code list. It
 * builds two sorted, filterable views from the list and fills the text fields from that first
 * area. The IDataErrorInfo indexer checks the numeric text fields as bindings ask for them and
 * keeps IsVerified current. SaveAndReturn runs SaveChanges inside a transaction group. SaveChanges
 * copies the edited values onto each area through UpdateBaseAreaProp and saves the areas one after
 * another, and the window passed as the command parameter is closed whether the save succeeds or
 * fails.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.RevitAccess.Helpers;
using FENLARIA.Exceptions;
using FENLARIA.Mappers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.PL.ViewModels;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.PL.DocPaneViewModels;

/// <summary> Back-End model for AreaSettingsUC.xaml(View). </summary>
public class AreaSettingsViewModel : BasePageViewModel, IDataErrorInfo
{
    /// <summary>
    /// When false, the next SearchQuery_1 assignment stores the text without re-filtering
    /// ViewCode_1. The setter puts the flag back to true afterwards, so one false value skips only
    /// one refresh.
    /// </summary>
    private bool _isCodeSearchChanging1 = true;
    /// <summary>
    /// Same one-shot skip flag as _isCodeSearchChanging1, applied to SearchQuery_2 and ViewCode_2.
    /// </summary>
    private bool _isCodeSearchChanging2 = true;
    private string _searchQuery_1 = string.Empty;
    private string _searchQuery_2 = string.Empty;
    /// <summary>
    /// Assigned only in the constructor. GetCodes and SaveChanges use it with the null-forgiving
    /// operator.
    /// </summary>
    private readonly IProjectService? _projectService;
    private readonly IApplicationSettingsService? _applicationSettingsService;
    /// <summary>
    /// Presentation copy of the application settings, mapped once at construction.
    /// UpdateBaseAreaProp reads IsRenameAreaByType from it.
    /// </summary>
    private ApplicationSettingsPM? _settings;
    /// <summary>
    /// Starts as an empty collection rather than null, so Count, All and FirstOrDefault in this
    /// class can run before the caller supplies the real selection.
    /// </summary>
    private ObservableCollection<BaseAreaPM> _selectedAreas = new ObservableCollection<BaseAreaPM>();
    private ObservableCollection<MuniCodePM>? _codes_1;
    private ICollectionView? _viewCode_1;
    private ObservableCollection<MuniCodePM>? _codes_2;
    private ICollectionView? _viewCode_2;
    private MuniCodePM? _code_1;
    private MuniCodePM? _code_2;

    /// <summary>
    /// The editable values are held as text so the bound boxes can hold input that is not yet a
    /// number. The indexer checks them with double.TryParse, and UpdateBaseAreaProp converts them
    /// with double.Parse, both using the current culture.
    /// </summary>
    private string _areaByUser = "0";
    private string _assets = "0";
    private string _height_1 = "0";
    private string _height_2 = "0";
    private string _apartmentNum = "0";
    private string _areaIdNum = "0";
    private string _apartment = "0";
    private string _height = "0";
    private string _heter = "0";

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string BTN_OK => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string BTN_CANCEL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string BASE_AREA_PROP_CTRL_BOX_HEADER => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string BASE_AREA_PROP_CTRL_TEXT_NEW_USAGE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string BASE_AREA_PROP_CTRL_TEXT_PREV_USAGE => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string COMMON_AREA_PROP_CTRL_BOX_HEADER_PROPS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string COMMON_AREA_PROP_CTRL_TEXT_ASSETS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string JERUSALEM_AREA_PROP_CTRL_BOX_HEADER_PROPS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string JERUSALEM_AREA_PROP_CTRL_TEXT_AREA => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string JERUSALEM_AREA_PROP_CTRL_TEXT_HEIGHT1 => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string JERUSALEM_AREA_PROP_CTRL_TEXT_HEIGHT2 => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string JERUSALEM_AREA_PROP_CTRL_APART_NUM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string TELAVIV_AREA_PROP_CTRL_BOX_HEADER_PROPS => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string TELAVIV_AREA_PROP_CTRL_TEXT_AREA_ID_NUM => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string TELAVIV_AREA_PROP_CTRL_TEXT_APART => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string TELAVIV_AREA_PROP_CTRL_TEXT_HEIGHT => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string TELAVIV_AREA_PROP_CTRL_TEXT_HETER => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string COMMON_AREA_PROP_CTRL_TEXT_MANUAL_AREA => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Returns l10n of page before LocalizationSrv updates.  </summary>
    public string WATERMARK_PLEASE_FILL => ResourceEmbeddedSrv.Instance.GetResource(GetPropertyName());

    /// <summary> Search string of _viewCode_1 ICollectionView.  </summary>
    public string SearchQuery_1 
    { 
        get => _searchQuery_1;
        set
        {
            // The filter is reapplied only while the skip flag is true. ViewCode_1 is assigned by
            // GetCodes, so this refresh depends on the page having loaded first.
            SetProperty(ref _searchQuery_1, value);
            OnPropertyChanged(nameof(SearchQuery_1));

            if (_isCodeSearchChanging1)
            {
                // Refresh runs CodeFilter_1 on every item again, which picks up the new query
                // text.
                ViewCode_1.Filter = CodeFilter_1;
                ViewCode_1.Refresh();
            }
            _isCodeSearchChanging1 = true;
        }
    }

    /// <summary> Search string of _viewCode_2 ICollectionView.  </summary>
    public string SearchQuery_2 
    { 
        get => _searchQuery_2;
        set
        {
            // Mirrors SearchQuery_1, but for the second (previous usage) code list.
            SetProperty(ref _searchQuery_2, value);
            OnPropertyChanged(nameof(SearchQuery_2));

            if (_isCodeSearchChanging2)
            {
                ViewCode_2.Filter = CodeFilter_2;
                ViewCode_2.Refresh();
            }
            _isCodeSearchChanging2 = true;
        }
    }

    /// <summary> List of BaseAreaPM.  </summary>
    public ObservableCollection<BaseAreaPM> SelectedAreas 
    {
        get => _selectedAreas;
        set 
        { 
            SetProperty(ref _selectedAreas, value);
            OnPropertyChanged(nameof(SelectedAreas));
            // The visibility flags and selected codes are computed, so they are re-raised only
            // when the whole collection is replaced. Adding items to the existing collection does
            // not notify. All returns true on an empty collection, so all three flags report true
            // before any area is set.
            OnPropertyChanged(nameof(IsCommonVisible));
            OnPropertyChanged(nameof(IsJerusalemVisible));
            OnPropertyChanged(nameof(IsTelAvivVisible));
            OnPropertyChanged(nameof(Code_1));
            OnPropertyChanged(nameof(Code_2));
        }
    }

    /// <summary> Flag to show CommonAreaPM view.  </summary>
    public bool IsCommonVisible => SelectedAreas.All(x => x is CommonAreaPM);

    /// <summary> Flag to show JerusalemAreaPM view.  </summary>
    public bool IsJerusalemVisible => SelectedAreas.All(x => x is JerusalemAreaPM);

    /// <summary> Flag to show TelAvivAreaPM.  </summary>
    public bool IsTelAvivVisible => SelectedAreas.All(x => x is TelAvivAreaPM);

    /// <summary> Codes of usages.  </summary>
    public ObservableCollection<MuniCodePM>? Codes_1 
    {
        get => _codes_1;
        set 
        { 
            // Replacing Codes_1 does not rebuild ViewCode_1. GetCodes always assigns the
            // collection and its view as a pair.
            SetProperty(ref _codes_1, value);
            OnPropertyChanged(nameof(Codes_1));
        }
    }

    /// <summary> ICollectionView of Codes.  </summary>
    public ICollectionView? ViewCode_1
    {
        get => _viewCode_1; 
        set 
        { 
            SetProperty(ref _viewCode_1, value);
            OnPropertyChanged(nameof(ViewCode_1));
        }
    }

    /// <summary> Codes of Prev usages.  </summary>
    public ObservableCollection<MuniCodePM>? Codes_2 
    {
        get => _codes_2;
        set 
        { 
            SetProperty(ref _codes_2, value);
            OnPropertyChanged(nameof(Codes_2));
        }
    }

    /// <summary> ICollectionView of Codes.  </summary>
    public ICollectionView? ViewCode_2
    {
        get => _viewCode_2; 
        set 
        { 
            SetProperty(ref _viewCode_2, value);
            OnPropertyChanged(nameof(ViewCode_2));
        }
    }

    /// <summary> Selected Code of usages.  </summary>
    public MuniCodePM? Code_1
    {
        get => _code_1;
        set 
        { 
            // CodeFilter_1 also keeps items that match the selected code, but changing Code_1 does
            // not refresh the view. The filter sees the new selection only on the next search
            // refresh.
            SetProperty(ref _code_1, value);
            OnPropertyChanged(nameof(Code_1));
        }
    }

    /// <summary> Selected Code of prev usages.  </summary>
    public MuniCodePM? Code_2
    {
        get => _code_2;
        set 
        { 
            SetProperty(ref _code_2, value);
            OnPropertyChanged(nameof(Code_2));
        }
    }

    /// <summary> Area by user.  </summary>
    public string AreaByUser
    {
        get => _areaByUser;
        set
        {
            // Checked by the indexer with double.TryParse. A value such as "12.5" passes, while ""
            // or "abc" marks the page unverified.
            SetProperty(ref _areaByUser, value);
            OnPropertyChanged(nameof(AreaByUser));
        }
    }

    /// <summary> Assets.  </summary>
    public string Assets 
    {
        get => _assets;
        set
        {
            SetProperty(ref _assets, value);
            OnPropertyChanged(nameof(Assets));
        }
    }

    /// <summary> Height 1 value for JerusalemAreaPM.  </summary>
    public string Height_1
    {
        get => _height_1; 
        set
        {
            SetProperty(ref _height_1, value);
            OnPropertyChanged(nameof(Height_1));
        }
    }

    /// <summary> Height 2 value for JerusalemAreaPM.  </summary>
    public string Height_2
    {
        get => _height_2;
        set
        {
            SetProperty(ref _height_2, value);
            OnPropertyChanged(nameof(Height_2));
        }
    }

    /// <summary> ApartmentNum value for JerusalemAreaPM.  </summary>
    public string ApartmentNum
    {
        get => _apartmentNum;
        set
        {
            SetProperty(ref _apartmentNum, value);
            OnPropertyChanged(nameof(ApartmentNum));
        }
    }

    /// <summary> AreaIdNum value for TelAvivAreaPM.  </summary>
    public string AreaIdNum
    {
        get => _areaIdNum; 
        set
        {
            SetProperty(ref _areaIdNum, value);
            OnPropertyChanged(nameof(AreaIdNum));
        }
    }

    /// <summary> Apartment value for TelAvivAreaPM.  </summary>
    public string Apartment
    { 
        get => _apartment;
        set
        {
            SetProperty(ref _apartment, value);
            OnPropertyChanged(nameof(Apartment));
        }
    }

    /// <summary> Height value for TelAvivAreaPM.  </summary>
    public string Height
    {
        get => _height; 
        set
        {
            SetProperty(ref _height, value);
            OnPropertyChanged(nameof(Height));
        }
    }

    /// <summary> Heter value for TelAvivAreaPM.  </summary>
    public string Heter
    {
        get => _heter;
        set
        {
            SetProperty(ref _heter, value);
            OnPropertyChanged(nameof(Heter));
        }
    }

    /// <summary> Save data and return.  </summary>
    public ICommand? SaveAndReturnCommand { get; private set; }

    /// <summary> Inherited from IDataErrorInfo.  </summary>
    public string Error => string.Empty;

    /// <summary> Inherited from IDataErrorInfo.  </summary>
    public string this[string columnName]
    {
        get
        {
            // WPF calls this for each bound property whose binding validates data errors. A
            // non-empty return is shown as that field's error. Each failing branch sets IsVerified
            // to false and returns at once. When the asked-for field passes, CheckVerification
            // rechecks every field for the area type.
            if (columnName == nameof(AreaByUser))
            {
                if (!double.TryParse(AreaByUser, out double result))
                {
                    IsVerified = false;
                    // The message key is taken from the current method (this getter) through
                    // GetPropertyName, not written as a fixed key. Every plain format failure uses
                    // this key.
                    return ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod()!.GetPropertyName());
                }
            }
            else if (columnName == nameof(Height_1))
            {
                // The blank check runs before parsing for Height_1. TryParse would also reject
                // blank text, so both paths give the same message.
                if (string.IsNullOrWhiteSpace(Height_1))
                {
                    IsVerified = false;
                    return ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod()!.GetPropertyName());
                }
                else
                {
                    if (!double.TryParse(Height_1, out double result))
                    {
                        IsVerified = false;
                        return ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod()!.GetPropertyName());
                    }
                    else
                    {
                        // Values that parse but are zero or negative get the separate Error_76
                        // message. For example, "0" and "-2" give Error_76, "x" gives the format
                        // message, and "3.5" passes.
                        if (double.Parse(Height_1) <= 0)
                        {
                            IsVerified = false;
                            return ResourceEmbeddedSrv.Instance.GetResource("Error_76");
                        }
                    }
                }
            }
            else if (columnName == nameof(Height_2))
            {
                // Height_2 is checked only for format, so zero and negative numbers are accepted.
                if (!double.TryParse(Height_2, out double result))
                {
                    IsVerified = false;
                    return ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod()!.GetPropertyName());
                }
            }
            else if (columnName == nameof(Height))
            {
                // Height uses the same rule as Height_1: it must parse, or the format message is
                // returned, and it must be greater than zero, or Error_76 is returned.
                if (!double.TryParse(Height, out double result))
                {
                    IsVerified = false;
                    return ResourceEmbeddedSrv.Instance.GetResource(MethodBase.GetCurrentMethod()!.GetPropertyName());
                }
                else
                {
                    if (double.Parse(Height) <= 0)
                    {
                        IsVerified = false;
                        return ResourceEmbeddedSrv.Instance.GetResource("Error_76");
                    }
                }
            }

            // Reached only when the asked-for field is valid or has no rule. IsVerified becomes
            // true only if every field checked for the first area's type passes.
            CheckVerification();
            return string.Empty;
        }
    }

    /// <summary> Constructs a new instance of AreaSettingsViewModel.  </summary>
    public AreaSettingsViewModel(IProjectService projectService, IApplicationSettingsService applicationSettingsService)
    {
        // SetTitle uses only resources, so it is safe to call before the services are stored.
        SetTitle();

        _projectService = projectService;
        _applicationSettingsService = applicationSettingsService;
        // Mapped once here. Settings changed later are not seen by this instance.
        _settings = ApplicationSettingsMapper.ToPresentation(_applicationSettingsService.ApplicationSettings);

        // The command parameter is passed on to SaveAndReturn as obj, which SaveAndReturn later
        // closes as a MetroWindow.
        SaveAndReturnCommand = new AsyncRelayCommand<object>(SaveAndReturn);
    }

    /// <summary> Gets called when page with the view is loaded into frame.  </summary>
    public override async Task PageLoadedAsync(object obj)
    {
        // SelectedAreas must be filled before this runs. GetCodes reads the first area, and with
        // an empty selection it leaves the code lists null.
        IsInitializing = true;
        await GetCodes();
        IsInitializing = false;
    }

    /// <summary>
    /// When given the settings window and an empty selection, closes it and shows the Error_55
    /// notification page instead. Otherwise it does nothing.
    /// </summary>
    private void BaseAreaView(object obj)
    {
        if (obj is AreaSettingsWindow windows)
        {
            if (SelectedAreas.Count == 0)
            {
                windows.Close();
                string msg = ResourceEmbeddedSrv.Instance.GetResource("Error_55");
                PageMngr.SetActivePage<NotificationPage>(msg);
                return;
            }
        }
    }

    /// <summary> Sets the title of this page.  </summary>
    public override void SetTitle()
    {
        // The title is the base title followed by " - " and a localized suffix.
        base.SetTitle();
        Title += " - " + ResourceEmbeddedSrv.Instance.GetResource($"{UCRUC.COMM}_1");
    }

    /// <summary>
    /// Only the first selected area chooses the municipality type and supplies the initial field
    /// values. The other areas only affect whether a shared code is pre-selected. Each branch
    /// repeats the same steps for its own MUNI_TYPE.
    /// </summary>
    private async Task GetCodes()
    {
        BaseAreaPM? selected = SelectedAreas.FirstOrDefault();

        // Common2AreaPM is tested before CommonAreaPM because a pattern chain takes the first
        // branch that matches. Any area matching both types loads the COMMON_2 codes.
        if (selected is Common2AreaPM common2)
        {
            try
            {
                MuniDataPM muniData = await _projectService!.GetMuniTypes(MUNI_TYPE.COMMON_2);
                // Two separate collections are built from the same ordered codes.
                // CollectionViewSource.GetDefaultView returns one shared view per source
                // collection, so a single collection would give both lists the same filter.
                Codes_1 = new ObservableCollection<MuniCodePM>(muniData.Codes.OrderBy(x => x.Code));
                ViewCode_1 = CollectionViewSource.GetDefaultView(Codes_1);
                Codes_2 = new ObservableCollection<MuniCodePM>(muniData.Codes.OrderBy(x => x.Code));
                ViewCode_2 = CollectionViewSource.GetDefaultView(Codes_2);

                // A code is pre-selected only when every area shares the same CodeNew. It is
                // looked up by number in the fetched list, so a code missing from the list also
                // leaves Code_1 null.
                if (IsAllSameNewCode(SelectedAreas))
                {
                    Code_1 = Codes_1.FirstOrDefault(x => x.Code == common2?.Data.UsageTypeNew.Code);
                }
                else
                {
                    // Null means "leave unchanged": UpdateBaseAreaProp keeps each area's own new
                    // usage when no code is chosen.
                    Code_1 = null;
                }
                if (IsAllSamePrevCode(SelectedAreas))
                {
                    Code_2 = Codes_2.FirstOrDefault(x => x.Code == common2?.Data.UsageTypePrev.Code);
                }
                else
                {
                    Code_2 = null;
                }

                // The first area's values are shown even when the other areas hold different ones.
                // Saving then writes these values to every selected area.
                AreaByUser = common2?.Data.AreaByUser.ToString();
                Assets = common2?.Data.Asset;
            }
            catch (MuniDataException muiExc)
            {
                // Only the municipal-data failure also clears IsVerified. Every failure path shows
                // a notification and logs the details, and the code lists may stay null.
                IsVerified = false;
                string msgGui = muiExc.Message;
                string msgLog = ExceptionMsg.GetMsg(muiExc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
            catch (AAreaException armExc)
            {
                string msgGui = armExc.Message;
                string msgLog = ExceptionMsg.GetMsg(armExc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
            catch (Exception exc)
            {
                // Unexpected errors show the fixed Error_258 text rather than the exception
                // message. The full exception goes to the log.
                string msgGui = ResourceEmbeddedSrv.Instance.GetResource("Error_258");
                string msgLog = ExceptionMsg.GetMsg(exc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
        }
        else if (selected is CommonAreaPM common)
        {
            try
            {
                // Same as the COMMON_2 branch, with the COMMON code list.
                MuniDataPM muniData = await _projectService!.GetMuniTypes(MUNI_TYPE.COMMON);
                Codes_1 = new ObservableCollection<MuniCodePM>(muniData.Codes.OrderBy(x => x.Code));
                ViewCode_1 = CollectionViewSource.GetDefaultView(Codes_1);
                Codes_2 = new ObservableCollection<MuniCodePM>(muniData.Codes.OrderBy(x => x.Code));
                ViewCode_2 = CollectionViewSource.GetDefaultView(Codes_2);

                if (IsAllSameNewCode(SelectedAreas))
                {
                    Code_1 = Codes_1.FirstOrDefault(x => x.Code == common?.Data.UsageTypeNew.Code);
                }
                else
                {
                    Code_1 = null;
                }
                if (IsAllSamePrevCode(SelectedAreas))
                {
                    Code_2 = Codes_2.FirstOrDefault(x => x.Code == common?.Data.UsageTypePrev.Code);
                }
                else
                {
                    Code_2 = null;
                }

                AreaByUser = common?.Data.AreaByUser.ToString();
                Assets = common?.Data.Asset;
            }
            catch (MuniDataException muiExc)
            {
                IsVerified = false;
                string msgGui = muiExc.Message;
                string msgLog = ExceptionMsg.GetMsg(muiExc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
            catch (AAreaException armExc)
            {
                string msgGui = armExc.Message;
                string msgLog = ExceptionMsg.GetMsg(armExc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
            catch (Exception exc)
            {
                string msgGui = ResourceEmbeddedSrv.Instance.GetResource("Error_258");
                string msgLog = ExceptionMsg.GetMsg(exc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
        }
        else if (selected is JerusalemAreaPM jer)
        {
            try
            {
                // The Jerusalem branch also loads both heights and the apartment number from the
                // first area.
                MuniDataPM muniData = await _projectService!.GetMuniTypes(MUNI_TYPE.JERUSALEM);
                Codes_1 = new ObservableCollection<MuniCodePM>(muniData.Codes.OrderBy(x => x.Code));
                ViewCode_1 = CollectionViewSource.GetDefaultView(Codes_1);
                Codes_2 = new ObservableCollection<MuniCodePM>(muniData.Codes.OrderBy(x => x.Code));
                ViewCode_2 = CollectionViewSource.GetDefaultView(Codes_2);

                if (IsAllSameNewCode(SelectedAreas))
                {
                    Code_1 = Codes_1.FirstOrDefault(x => x.Code == jer?.Data.UsageTypeNew.Code);
                }
                else
                {
                    Code_1 = null;
                }
                if (IsAllSamePrevCode(SelectedAreas))
                {
                    Code_2 = Codes_2.FirstOrDefault(x => x.Code == jer?.Data.UsageTypePrev.Code);
                }
                else
                {
                    Code_2 = null;
                }

                AreaByUser = jer?.Data.AreaByUser.ToString();
                Height_1 = jer?.Data.Height_1.ToString();
                Height_2 = jer?.Data.Height_2.ToString();
                ApartmentNum = jer?.Data.ApartmentNum;
            }
            catch (MuniDataException muiExc)
            {
                IsVerified = false;
                string msgGui = muiExc.Message;
                string msgLog = ExceptionMsg.GetMsg(muiExc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
            catch (AAreaException armExc)
            {
                string msgGui = armExc.Message;
                string msgLog = ExceptionMsg.GetMsg(armExc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
            catch (Exception exc)
            {
                string msgGui = ResourceEmbeddedSrv.Instance.GetResource("Error_258");
                string msgLog = ExceptionMsg.GetMsg(exc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
        }
        else if (selected is TelAvivAreaPM telAviv)
        {
            try
            {
                // The Tel Aviv branch does not set AreaByUser, so that field keeps its initial
                // "0".
                MuniDataPM muniData = await _projectService!.GetMuniTypes(MUNI_TYPE.TEL_AVIV);
                Codes_1 = new ObservableCollection<MuniCodePM>(muniData.Codes.OrderBy(x => x.Code));
                ViewCode_1 = CollectionViewSource.GetDefaultView(Codes_1);
                Codes_2 = new ObservableCollection<MuniCodePM>(muniData.Codes.OrderBy(x => x.Code));
                ViewCode_2 = CollectionViewSource.GetDefaultView(Codes_2);

                if (IsAllSameNewCode(SelectedAreas))
                {
                    Code_1 = Codes_1.FirstOrDefault(x => x.Code == telAviv?.Data.UsageTypeNew.Code);
                }
                else
                {
                    Code_1 = null;
                }
                if (IsAllSamePrevCode(SelectedAreas))
                {
                    Code_2 = Codes_2.FirstOrDefault(x => x.Code == telAviv?.Data.UsageTypePrev.Code);
                }
                else
                {
                    Code_2 = null;
                }

                AreaIdNum = telAviv?.Data.AreaIdNum.ToString();
                Apartment = telAviv?.Data.Apartment;
                Height = telAviv?.Data.Height.ToString();
                Heter = telAviv?.Data.Heter;
            }
            catch (MuniDataException muiExc)
            {
                IsVerified = false;
                string msgGui = muiExc.Message;
                string msgLog = ExceptionMsg.GetMsg(muiExc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
            catch (AAreaException armExc)
            {
                string msgGui = armExc.Message;
                string msgLog = ExceptionMsg.GetMsg(armExc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
            catch (Exception exc)
            {
                string msgGui = ResourceEmbeddedSrv.Instance.GetResource("Error_258");
                string msgLog = ExceptionMsg.GetMsg(exc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
        }
    }

    /// <summary>
    /// Copies the dialog values onto one area. For the name, a non-null Code_1 with a number other
    /// than 0 is used. If Code_1's number is 0, Code_2 is used when it is non-null and not 0. If
    /// Code_1 is null, the name is never changed. Any rename happens only when IsRenameAreaByType
    /// is set.
    /// </summary>
    private void UpdateBaseAreaProp(BaseAreaPM baseArea)
    {
        if (Code_1 != null)
        {
            if (Code_1.Code != 0)
            {
                // For example, Code_1 with number 0 and Code_2 with number 12 renames the area to
                // Code_2.Name. If both numbers are 0, the name stays as it is.
                baseArea.Name = _settings!.BehavioursSettings.IsRenameAreaByType ? Code_1.Name : baseArea.Name;
            }
            else
            {
                if (Code_2 != null && Code_2.Code != 0)
                {
                    baseArea.Name = _settings!.BehavioursSettings.IsRenameAreaByType ? Code_2.Name : baseArea.Name;
                }
            }
        }

        if (baseArea is CommonAreaPM common)
        {
            // A null code leaves the area's existing usage in place, so areas in a mixed selection
            // keep their own codes unless the user picks one.
            if (Code_1 != null)
            {
                common.Data.UsageTypeNew = Code_1;
            }
           
            if (Code_2 != null)
            {
                common.Data.UsageTypePrev = Code_2;
            }
            
            // double.Parse throws on text that does not parse. That stops SaveChanges at this
            // area, and the areas after it are not saved.
            common.Data.AreaByUser = double.Parse(AreaByUser);
            common.Data.Asset = Assets;
        }
        else if (baseArea is JerusalemAreaPM jerusalem)
        {
            if (Code_1 != null)
            {
                jerusalem.Data.UsageTypeNew = Code_1;
            }
            
            if (Code_2 != null)
            {
                jerusalem.Data.UsageTypePrev = Code_2;
            }
            
            // All three numbers are parsed here. The indexer has already checked them against the
            // Jerusalem rules.
            jerusalem.Data.AreaByUser = double.Parse(AreaByUser);
            jerusalem.Data.Height_1 = double.Parse(Height_1);
            jerusalem.Data.Height_2 = double.Parse(Height_2);
            jerusalem.Data.ApartmentNum = ApartmentNum;
        }
        else if (baseArea is TelAvivAreaPM telAviv)
        {
            if (Code_1 != null)
            {
                telAviv.Data.UsageTypeNew = Code_1;
            }
            
            if (Code_2 != null)
            {
                telAviv.Data.UsageTypePrev = Code_2;
            }
            
            // AreaIdNum text is stored as a double, so values like "7" and "7.0" end up the same.
            telAviv.Data.AreaIdNum = double.Parse(AreaIdNum);
            telAviv.Data.Apartment = Apartment;
            telAviv.Data.Height = double.Parse(Height);
            telAviv.Data.Heter = Heter;
        }
    }

    /// <summary> Checks if properties of view belong to verified state.  </summary>
    private void CheckVerification()
    {
        // Picks the rule set from the first area's type. An empty selection (null) or an unlisted
        // type matches no case and leaves IsVerified as it was.
        switch (SelectedAreas.FirstOrDefault())
        {
            case CommonAreaPM:
                IsVerified = VerifyCommon();
                break;
            case JerusalemAreaPM:
                IsVerified = VerifyJerusalem();
                break;
            case TelAvivAreaPM:
                IsVerified = VerifyTelAviv();
                break;
        }
    }

    /// <summary>
    /// Only AreaByUser is checked for common areas. Assets may hold any text.
    /// </summary>
    private bool VerifyCommon()
    {
        bool areaByUser = double.TryParse(AreaByUser, out double result1);
        return areaByUser;
    }

    private bool VerifyJerusalem()
    {
        bool areaByUser = double.TryParse(AreaByUser, out double result1);
        // Matches the indexer's Height_1 rule: the text must be a number above zero. The
        // blank-text test is already covered by TryParse failing.
        bool height1 = double.TryParse(Height_1, out double result2) && result2 > 0 && !string.IsNullOrWhiteSpace(Height_1);
        // Height_2 needs only to parse, matching the indexer, so negative values count as valid.
        bool height2 = double.TryParse(Height_2, out double result3);
        return areaByUser && height1 && height2;
    }

    private bool VerifyTelAviv()
    {
        // Only Height is checked for Tel Aviv areas, and it must be greater than zero.
        bool height = double.TryParse(Height, out double result1) && result1 > 0;
        return height;
    }

    /// <summary>
    /// An item is kept when the query is empty, when its text contains the query ignoring case, or
    /// when its text contains the selected code's text. The last rule keeps the current choice
    /// visible while the list is searched.
    /// </summary>
    private bool CodeFilter_1(object obj)
    {
        if (obj is not MuniCodePM code)
        {
            return false;
        }

        // For example, the query "Res" keeps every item whose ToString contains "res" in any case,
        // plus the selected item.
        return string.IsNullOrEmpty(SearchQuery_1) || 
            code.ToString().ToLower().Contains(SearchQuery_1.ToLower()) ||
            (Code_1 != null && code.ToString().ToLower().Contains(Code_1.ToString().ToLower()));
    }

    /// <summary>
    /// Same rules as CodeFilter_1, using SearchQuery_2 and Code_2.
    /// </summary>
    private bool CodeFilter_2(object obj)
    {
        if (obj is not MuniCodePM code)
        {
            return false;
        }

        return string.IsNullOrEmpty(SearchQuery_2) || 
            code.ToString().ToLower().Contains(SearchQuery_2.ToLower()) ||
            (Code_2 != null && code.ToString().ToLower().Contains(Code_2.ToString().ToLower()));
    }

    /// <summary>
    /// With no areas selected, returns before any try block, so the window stays open.
    /// </summary>
    private async Task SaveAndReturn(object? obj)
    {
        if (SelectedAreas.Count == 0)
        {
            return;
        }

        try
        {
            try
            {
                // The progress range is sized to the number of areas. SaveChanges advances it once
                // per saved area.
                StatusManager.StartLong(SelectedAreas.Count, true);
                LogSrv.Instance.Info($"Save Areas");

                // All the area saves run inside one named transaction group, through the helper's
                // async wrapper.
                await new TransactionHelper().UsingTransactionGroupAsync(
                    ResourceEmbeddedSrv.Instance.GetResource("AreaSettingsViewModel_1"),
                    SaveChanges);

                // The refresh flag is raised only when the whole group completes without an
                // exception.
                StatusManager.IsNeedRefresh = true;
                LogSrv.Instance.Info($"Close window");
            }
            catch (MuniDataException muiExc)
            {
                // On any failure, every selected area is refreshed, including any already updated
                // by UpdateBaseAreaProp earlier in the loop.
                foreach (var item in SelectedAreas)
                {
                    item.RefreshItem();
                }

                string msgGui = muiExc.Message;
                string msgLog = ExceptionMsg.GetMsg(muiExc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
            catch (AAreaException armExc)
            {
                foreach (var item in SelectedAreas)
                {
                    item.RefreshItem();
                }

                string msgGui = armExc.Message;
                string msgLog = ExceptionMsg.GetMsg(armExc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
            catch (Exception exc)
            {
                foreach (var item in SelectedAreas)
                {
                    item.RefreshItem();
                }

                // Unlike GetCodes, unexpected errors here show the raw exception message.
                string msgGui = exc.Message;
                string msgLog = ExceptionMsg.GetMsg(exc);

                PageMngr.SetActivePage<NotificationPage>(msgGui);
                LogSrv.Instance.Error(msgLog);
            }
        }
        finally
        {
            // Runs on success and on every handled error. It stops the progress display and then
            // closes the window, which must be the MetroWindow given as the command parameter.
            StatusManager.StopLong();
            ((MahApps.Metro.Controls.MetroWindow)obj!).Close();
        }
    }
    
    /// <summary>
    /// Areas are handled one at a time: copy the values, await the save, then advance the progress.
    /// An exception stops the loop, so later areas are neither updated nor saved.
    /// </summary>
    private async Task SaveChanges()
    {
        foreach (BaseAreaPM area in SelectedAreas)
        {
            UpdateBaseAreaProp(area);
            await _projectService!.SaveAreaData(area);
            StatusManager.UpdateProgress();
        }
    }

    /// <summary> Determines whether the new Codes are the same for all specified BaseAreaPMs.  </summary>
    private bool IsAllSameNewCode(ObservableCollection<BaseAreaPM> areaPMs)
    {
        // An empty or null collection counts as not shared, so no code is pre-selected.
        if (areaPMs == null || areaPMs.Count == 0)
        {
            return false;
        }

        var firstAreaPM = areaPMs[0];

        // The first area is also compared with itself, which always matches. For example, CodeNew
        // values 5, 5, 7 return false at the third area.
        foreach (var areaPM in areaPMs)
        {
            if (areaPM.CodeNew != firstAreaPM.CodeNew)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary> Determines whether the Prev Codes are the same for all specified BaseAreaPMs.  </summary>
    private bool IsAllSamePrevCode(ObservableCollection<BaseAreaPM> areaPMs)
    {
        // Same check as IsAllSameNewCode, applied to CodePrev.
        if (areaPMs == null || areaPMs.Count == 0)
        {
            return false;
        }

        var firstAreaPM = areaPMs[0];

        foreach (var areaPM in areaPMs)
        {
            if (areaPM.CodePrev != firstAreaPM.CodePrev)
            {
                return false;
            }
        }

        return true;
    }
}
