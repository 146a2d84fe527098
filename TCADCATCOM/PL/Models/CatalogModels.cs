/*
 * Screen models for catalogs, application settings and unit mapping. Properties with a backing
 * field raise PropertyChanged through SetProperty so bound views update, while plain
 * auto-properties raise nothing. The Clone methods copy at different depths: CatalogInfoM gets its
 * own Units, UnitsM gets a new list of cloned unit rows, and each cloned UnitsCatalogM still
 * points at the same Revit types and calculation units as its source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TCADCATCOM.DL.Models;
using TCADCATCOM.Utils;

namespace TCADCATCOM.PL.Models
{
    public class CatalogInfoM : BaseM, ICloneable
    {
        private string _uid = string.Empty;
        public string Uid { get => _uid; set => SetProperty(ref _uid, value); }
        private string _name = string.Empty;
        public string Name { get => _name; set => SetProperty(ref _name, value); }
        private string _version = string.Empty;
        public string Version { get => _version; set => SetProperty(ref _version, value); }
        private string _createdDate = string.Empty;
        public string CreatedDate { get => _createdDate; set => SetProperty(ref _createdDate, value); }
        private string _description = string.Empty;
        public string Description { get => _description; set => SetProperty(ref _description, value); }
        private string _img = string.Empty;
        public string Img_base_64 { get => _img; set => SetProperty(ref _img, value); }
        private string _path = string.Empty;
        public string CatalogFullPath { get => _path; set => SetProperty(ref _path, value); }
        private UnitsM _units = new UnitsM();
        public UnitsM Units { get => _units; set => SetProperty(ref _units, value); }
        /// <summary>
        /// This raises no change event, and Clone does not replace it, so a copy and its source
        /// share one configuration object.
        /// </summary>
        public CatalogConfiguration CatalogConfiguration { get; set; } = new CatalogConfiguration();

        public object Clone()
        {
            var copy = CloneM<CatalogInfoM>();
            // The field is replaced after the member-wise copy so the copy gets its own units
            // tree, and a null Units stays null. Setting the field directly skips notification,
            // but the copy has no listeners yet anyway.
            copy._units = (UnitsM)Units?.Clone();
            return copy;
        }
    }

    public class AppSettingsM : BaseM, ICloneable
    {
        public ActiveCatalog ActiveCatalog { get; set; } = new ActiveCatalog();
        private bool _isRTL;
        public bool IsRTL { get => _isRTL; set => SetProperty(ref _isRTL, value); }
        private bool _isCalcViewRTL;
        public bool IsCalcViewRTL { get => _isCalcViewRTL; set => SetProperty(ref _isCalcViewRTL, value); }
        /// <summary>
        /// These are the defaults when nothing overwrites them: visible-element selection, ids
        /// shown and a browser font size of 12.
        /// </summary>
        private GetRvtElementsRule _selectionType = GetRvtElementsRule.VisEls;
        public GetRvtElementsRule SelectionType { get => _selectionType; set => SetProperty(ref _selectionType, value); }
        private bool _isShowId = true;
        public bool IsShowId { get => _isShowId; set => SetProperty(ref _isShowId, value); }
        private bool _isShowItemCategoryName;
        public bool IsShowItemCategoryName { get => _isShowItemCategoryName; set => SetProperty(ref _isShowItemCategoryName, value); }
        private bool _isOnSelect;
        public bool IsOnSelectShowOrSelectElements { get => _isOnSelect; set => SetProperty(ref _isOnSelect, value); }
        private double _browserFontSize = 12d;
        public double BrowserFontSize { get => _browserFontSize; set => SetProperty(ref _browserFontSize, value); }
        private string _catalogsRootPath = string.Empty;
        public string CatalogsRootPath { get => _catalogsRootPath; set => SetProperty(ref _catalogsRootPath, value); }
        /// <summary>
        /// Unlike the other settings this raises no change event, so a bound view does not see
        /// later changes to it.
        /// </summary>
        public string WebServiceUrl { get; set; }

        /// <summary>A copy for the settings dialog, so Cancel leaves these settings untouched.</summary>
        public object Clone()
        {
            var copy = CloneM<AppSettingsM>();
            // A fresh ActiveCatalog keeps edits to the copy away from the original. Only Uid is
            // carried over, so any other member of ActiveCatalog starts at its default in the
            // copy.
            copy.ActiveCatalog = new ActiveCatalog { Uid = ActiveCatalog.Uid };
            return copy;
        }
    }

    public class UnitsM : BaseM, ICloneable
    {
        public string Units_system { get; set; } = string.Empty;
        public ObservableCollection<UnitsCatalogM> UnitsCatalogs { get; set; } = new ObservableCollection<UnitsCatalogM>();

        /// <summary>A copy whose unit rows can be edited without touching these.</summary>
        public object Clone()
        {
            var copy = CloneM<UnitsM>();
            // The copy holds a new collection of cloned rows, so adding, removing or editing rows
            // in the copy leaves the original list unchanged.
            copy.UnitsCatalogs = new ObservableCollection<UnitsCatalogM>();
            foreach (var u in UnitsCatalogs) copy.UnitsCatalogs.Add((UnitsCatalogM)u.Clone());
            return copy;
        }
    }

    /// <summary>A catalog unit with the Revit calculation type / unit chosen for it.</summary>
    public class UnitsCatalogM : BaseM, ICloneable
    {
        /// <summary>
        /// Neither id nor CalcType raises a change event, so a bound view keeps the value it read
        /// when it bound.
        /// </summary>
        public int id { get; set; }
        private string _unitValue = string.Empty;
        public string UnitValue { get => _unitValue; set => SetProperty(ref _unitValue, value); }
        public CatalogHelper.CalcType CalcType { get; set; }
        private string _displayName = string.Empty;
        public string DisplayName { get => _displayName; set => SetProperty(ref _displayName, value); }
        private ObservableCollection<UnitsRvtM> _unitsRvts = new ObservableCollection<UnitsRvtM>();
        public ObservableCollection<UnitsRvtM> UnitsRvts { get => _unitsRvts; set => SetProperty(ref _unitsRvts, value); }
        private UnitsRvtM _unitsRvt = new UnitsRvtM();
        public UnitsRvtM UnitsRvt
        {
            get => _unitsRvt;
            set
            {
                // Calculation_units is read through UnitsRvt, so its change event is raised only
                // when UnitsRvt really changes. Assigning the same instance again makes
                // SetProperty return false, and no event is raised.
                if (SetProperty(ref _unitsRvt, value)) OnPropertyChanged(nameof(Calculation_units));
            }
        }
        private CalculationUnitM _calculationUnit = new CalculationUnitM();
        public CalculationUnitM CalculationUnit { get => _calculationUnit; set => SetProperty(ref _calculationUnit, value); }
        /// <summary>The calculation units the chosen Revit type offers.</summary>
        public ObservableCollection<CalculationUnitM> Calculation_units => UnitsRvt?.Calculation_units ?? new ObservableCollection<CalculationUnitM>();

        /// <summary>A copy sharing the Revit calculation types (they are the one units catalog).</summary>
        public object Clone()
        {
            // The copy is shallow: UnitsRvts, UnitsRvt and CalculationUnit are the same instances
            // in both. Editing CorrectionFormula through the copy therefore changes the original
            // too, while assigning a different UnitsRvt or CalculationUnit to the copy does not.
            return CloneM<UnitsCatalogM>();
        }
    }

    public class UnitsRvtCatalogM : BaseM
    {
        public ObservableCollection<UnitsRvtM> UnitsRvts { get; set; } = new ObservableCollection<UnitsRvtM>();
    }

    public class UnitsRvtM : BaseM
    {
        public string Uid { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public ObservableCollection<CalculationUnitM> Calculation_units { get; set; } = new ObservableCollection<CalculationUnitM>();
    }

    public class CalculationUnitM : BaseM
    {
        public string Uid { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string rvt_mapping_2020 { get; set; } = string.Empty;
        /// <summary>
        /// Rvt_mapping_per_version prefers this id and falls back to rvt_mapping_2020 only when
        /// this one is null or empty. For example, an empty value here with a 2020 id set yields
        /// the 2020 id.
        /// </summary>
        public string rvt_mapping_2023 { get; set; } = string.Empty;
        private string _correctionFormula = string.Empty;
        /// <summary>
        /// This is the only member of the class that raises a change event. Because UnitsCatalogM
        /// copies share this object, an edit here shows through every copy.
        /// </summary>
        public string CorrectionFormula { get => _correctionFormula; set => SetProperty(ref _correctionFormula, value); }
        /// <summary>The Revit unit id for this build (Revit 2025: the 2023+ unit ids, else the old one).</summary>
        public string Rvt_mapping_per_version => string.IsNullOrEmpty(rvt_mapping_2023) ? rvt_mapping_2020 : rvt_mapping_2023;
    }

    public class CatalogEditorM : BaseM
    {
        public List<CatalogUnitDefinition> CatalogUnitDefinitions { get; set; } = new List<CatalogUnitDefinition>();
        public ObservableCollection<UnitsCatalogM> UnitsCatalogs { get; set; } = new ObservableCollection<UnitsCatalogM>();
    }

    /// <summary>The excel column layout as edited on screen.</summary>
    public class ExcelConfigurationM : BaseM
    {
        /// <summary>
        /// None of these values raises a change event. The six column defaults below, 0 to 5, are
        /// distinct and each lies below the MaxAmountColumns default of 6.
        /// </summary>
        public int IndexShit { get; set; }
        public int StartRow { get; set; } = 1;
        public int MaxAmountColumns { get; set; } = 6;
        public int ItemId { get; set; } = 0;
        public int Description { get; set; } = 1;
        public int Unit { get; set; } = 2;
        public int Quantity { get; set; } = 3;
        public int Price { get; set; } = 4;
        public int ItemCategoryName { get; set; } = 5;
    }
}
