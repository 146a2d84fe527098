/*
 * Holds the export options a settings view binds to: target folder, open, validate, block, DWFX,
 * element-property, area, texture and image-quality flags, plus a sheet configuration. The
 * constructor resolves the Revit data provider and, for non-family documents, the project info.
 * IsUseModelDirectoryPath reads that project info to pick the export folder from the model's
 * location or from the stored application settings. IDataErrorInfo validation covers only
 * ExportPath. Most setters call SetProperty and then raise the change for the same name again.
 */
using Autodesk.Revit.DB;
using System.IO;
using FENLARIA.DL.RevitAccess;
using FENLARIA.SL;

namespace FENLARIA.PL.Models
{
    public class ExportSettingsPM : BaseSettingsViewModel, System.ComponentModel.IDataErrorInfo
    {
        private readonly IRevitDataProvider _revitDataProvider;
        /// <summary>
        /// Stays null for family documents. Members read it with null-conditional access, so a null
        /// value falls back to the stored application export path.
        /// </summary>
        private readonly ProjectInfoPM _projectInfo;

        private string _exportPath;
        private bool _isUseModelDirectoryPath;
        private bool _isOpenExport;
        private bool _isValidateBeforeExport;
        private bool _isUseBlocks;
        private bool _isOpenExcelExport;
        private bool _isExportDwfx;
        private bool _isInsertDwfx;
        /// <summary>
        /// On by default. Turning it off also clears ExportAreas (see ElementProperties).
        /// </summary>
        private bool _elementProperties = true;
        private bool _exportAreas;
        private bool _exportTextures;
        private IMAGE_QUALITY _imageQuality = IMAGE_QUALITY.PRESENTATION;
        private SheetConfigurationPM _sheetConfiguration;

        /// <summary>
        /// Reported as verified whatever the current values are. Path problems surface only through
        /// the indexer below.
        /// </summary>
        public override bool IsVerified => true;
        public string ExportPath
        {
            get => _exportPath;
            set
            {
                SetProperty(ref _exportPath, value);
                OnPropertyChanged(nameof(ExportPath));
            }
        }
        public bool IsUseModelDirectoryPath
        {
            get => _isUseModelDirectoryPath;
            set
            {
                // The requested value is forced to false for cloud projects, so the model folder
                // is never used there. For example, setting true on a cloud model stores false and
                // sets ExportPath to the application-settings path.
                var analysis = value;
                if (_projectInfo?.IsCloud ?? false) analysis = false;
                if (analysis)
                {
                    // With a known model file path, the folder is that file's directory. For
                    // example, C:\Models\A.rvt gives C:\Models. Otherwise the stored application
                    // export path is used.
                    if (!string.IsNullOrEmpty(_projectInfo?.FilePath)) ExportPath = Path.GetDirectoryName(_projectInfo?.FilePath ?? _applicationSettingsService.ApplicationSettings.ExportSettings.ExportPath);
                    else ExportPath = _applicationSettingsService.ApplicationSettings.ExportSettings.ExportPath;
                }
                else
                {
                    // Unchecking resets the path to the stored application setting, discarding any
                    // path typed by hand.
                    ExportPath = _applicationSettingsService.ApplicationSettings.ExportSettings.ExportPath;
                }
                // ExportPath is assigned before the flag is stored, so both notifications below
                // fire after the path is final.
                SetProperty(ref _isUseModelDirectoryPath, analysis);
                OnPropertyChanged(nameof(IsUseModelDirectoryPath));
                OnPropertyChanged(nameof(ExportPath));
            }
        }
        public bool IsOpenExport
        {
            get => _isOpenExport;
            set
            {
                SetProperty(ref _isOpenExport, value);
                OnPropertyChanged(nameof(IsOpenExport));
            }
        }
        public bool IsValidateBeforeExport
        {
            get => _isValidateBeforeExport;
            set
            {
                SetProperty(ref _isValidateBeforeExport, value);
                OnPropertyChanged(nameof(IsValidateBeforeExport));
            }
        }
        public bool IsUseBlocks
        {
            get => _isUseBlocks;
            set
            {
                SetProperty(ref _isUseBlocks, value);
                OnPropertyChanged(nameof(IsUseBlocks));
            }
        }
        public bool IsOpenExcelExport
        {
            get => _isOpenExcelExport;
            set
            {
                SetProperty(ref _isOpenExcelExport, value);
                OnPropertyChanged(nameof(IsOpenExcelExport));
            }
        }
        public bool IsExportDwfx
        {
            get => _isExportDwfx;
            set
            {
                SetProperty(ref _isExportDwfx, value);
                OnPropertyChanged(nameof(IsExportDwfx));
            }
        }
        public bool IsInsertDwfx
        {
            get => _isInsertDwfx;
            set
            {
                SetProperty(ref _isInsertDwfx, value);
                OnPropertyChanged(nameof(IsInsertDwfx));
            }
        }
        public bool ElementProperties
        {
            get => _elementProperties;
            set
            {
                SetProperty(ref _elementProperties, value);
                // Areas depend on element properties. Clearing this flag also clears ExportAreas,
                // but setting it back does not restore areas.
                if (!_elementProperties) ExportAreas = false;
                OnPropertyChanged(nameof(ElementProperties));
            }
        }
        public bool ExportAreas
        {
            get => _exportAreas;
            set
            {
                SetProperty(ref _exportAreas, value);
                OnPropertyChanged(nameof(ExportAreas));
            }
        }
        public bool ExportTextures
        {
            get => _exportTextures;
            set
            {
                SetProperty(ref _exportTextures, value);
                OnPropertyChanged(nameof(ExportTextures));
            }
        }
        public IMAGE_QUALITY ImageQuality
        {
            get => _imageQuality;
            set
            {
                SetProperty(ref _imageQuality, value);
                OnPropertyChanged(nameof(ImageQuality));
            }
        }


        public SheetConfigurationPM SheetConfiguration
        {
            get => _sheetConfiguration;
            // Unlike the other setters, this one makes no explicit OnPropertyChanged call and
            // relies on SetProperty alone.
            set => SetProperty(ref _sheetConfiguration, value);
        }

        /// <summary>
        /// Resolves the data provider from HostApp's service lookup. Project info is fetched only
        /// when the active document is not a family, so _projectInfo stays null for families.
        /// </summary>
        public ExportSettingsPM()
        {
            _revitDataProvider = HostApp.GetSrv<IRevitDataProvider>();
            if (!_revitDataProvider.IsFamilyDocument)
                _projectInfo = ProjectService.GetProjectInfo();
        }


        /// <summary>
        /// The object-level error is always empty; only per-property errors are reported.
        /// </summary>
        public string Error => string.Empty;
        /// <summary>
        /// Only ExportPath is checked. A blank path returns the empty-path message and a
        /// non-existent folder returns the not-exist message, both read from embedded resources. An
        /// empty string means the value is valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(ExportPath))
                {
                    if (string.IsNullOrWhiteSpace(ExportPath)) return ResourceEmbeddedSrv.Instance.GetResource("Resources_Errors_Path_Empty");
                    if (!System.IO.Directory.Exists(ExportPath)) return ResourceEmbeddedSrv.Instance.GetResource("Resources_Errors_Path_IsNotExist");
                }
                return string.Empty;
            }
        }
    }
}
