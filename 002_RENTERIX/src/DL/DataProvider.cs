/*
 * Acts as the add-in's data facade: each public method resolves the services, the view models and
 * the Revit data provider it needs through HostApp.IHstApp.GetService at the moment of the call,
 * then forwards the work and adapts the result for the UI. The only state it holds is the shared
 * instance returned by App. The active catalog's Uid is read from MainVM.ActiveCatalogInfo on
 * every call, so a catalog change in the UI affects the next call. The longer flows here are the
 * calculation in Calculte, the Excel-to-JSON catalog conversion with its pre-checks, the catalog
 * update from the web service, and the export and import of .rcm mapping rule files. Most of the
 * Revit element queries go through GetRvtElements, with a GetRvtElementsRule value choosing which
 * elements come back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;

using TCADCATCOM.SL;
using TCADCATCOM.DL.Models;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.Utils;
using TCADCATCOM.DL;
using RevitAPI = Autodesk.Revit.DB;
using RevitAPIUI = Autodesk.Revit.UI;
using RENTERIX.RVT;
using RENTERIX.SL;
using TCADCATCOM.PL.Models;
using TCADCATCOM.PL;
using RENTERIX.PL.Models;
using RENTERIX.PL.ViewModels;
using Mapper = RENTERIX.PL.Models.Mapper;

namespace RENTERIX.DL
{
    /// <summary>
    /// Implements IDataProvider. Callers normally reach it through App, while the other methods
    /// work without any instance fields, so all of them depend only on the services registered in
    /// HostApp.IHstApp.
    /// </summary>
    public class DataProvider : IDataProvider
    {
        //Объявляем объект синхронизации
        static object locker = new object();

        // Объявляем переменную app, используя спецификатор volatile, 
        // чтобы исключить проблемы, связанные с оптимизациями
        private volatile static DataProvider app;

        // В этом свойстве проверяем, инициализирована ли переменная app
        public static IDataProvider App
        {
            // The lock is taken on every read, not only the first one, so every caller queues
            // briefly on locker even after the instance exists.
            get
            {
                // Такая конструкция необходима для безопасного
                // использования кода в многопоточных приложениях
                lock (locker)
                {
                    // Only the first caller to enter the lock finds app null. Later callers,
                    // including any thread that waited on the lock during creation, get that same
                    // instance.
                    if (app == null)
                    {
                        app = new DataProvider();
                    }
                }

                // The field is read after the lock is released. It can no longer be null here,
                // because the first access assigned it and nothing in this class clears it.
                return app;
            }
        }

        /// <summary>
        /// The constructor is public, so an instance built directly with new is separate from the
        /// one that App hands out. Because the methods keep no instance state, both behave the same
        /// way.
        /// </summary>
        public DataProvider()
        {
        }

        /// <summary>
        /// Runs a full calculation for the elements that calculate_type selects in the active
        /// catalog. It returns a positional list: index 0 holds the mapped calculation items, 1 the
        /// mapped Result1 rows, 2 the start/end time report and 3 the catalog ids found on elements
        /// but not declared in the catalog. Callers must read the list by these positions.
        /// </summary>
        public List<object> Calculte(GetRvtElementsRule calculate_type)
        {
            HostVM hostVM = HostApp.IHstApp.GetService<HostVM>();
            ICatalogCalculationSrv catalogCalculationSrv = HostApp.IHstApp.GetService<ICatalogCalculationSrv>();
            List<object> objects = new();
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            StatusBarVM statusBarVM = mainVM.StatusBar;

            // The progress bar is driven on a scale of 10. It is set to 1 here, to 5 after the
            // per-element results, and to 10 at the end, before it is reset and hidden.
            statusBarVM.UpdateProgressBar("Расчет", true, false, true, 10, 1);

            CalcReportStartEndTimeM calcReport = new();
            // The start time is taken before the Revit elements are collected, so the report
            // covers collection, Result1 and CalculateData.
            calcReport.UpdateStartTime();

            List<object> rvtElementMs = hostVM.RvtDataProvider.GetRvtElements(calculate_type, mainVM.ActiveCatalogInfo.Uid);
            // The undeclared ids and Result1 both come from the same rvtElementMs list. Both
            // therefore describe exactly the element set that was selected once above.
            List<string> notDeclaredCatIds = catalogCalculationSrv.GetNotDeclaredCatIds(rvtElementMs);
            List<object> result1s = catalogCalculationSrv.Result1(rvtElementMs);
            statusBarVM.UpdateProgressBar("Расчет", true, false, true, 10, 5);
            // CalculateData takes the intermediate Result1 output, not the raw elements. Result1
            // must therefore run first, and its list is also kept for the second slot of the
            // result.
            List<object> catalogItems = catalogCalculationSrv.CalculateData(result1s);

            // The end time is recorded before the mapping below, so the time spent mapping for the
            // UI is not counted in the report.
            calcReport.UpdateEndTime();

            objects.Add(Mapper.MapToCalcItemM(catalogItems));
            objects.Add(Mapper.MapToResult1(result1s));
            objects.Add(calcReport);
            objects.Add(notDeclaredCatIds);

            statusBarVM.UpdateProgressBar("Расчет", true, false, true, 10, 10);
            // An empty caption and 0 of 0 steps return the status bar to its idle state once the
            // calculation is done.
            statusBarVM.UpdateProgressBar("", false, false, true, 0, 0);
            return objects;
        }

        /// <summary>
        /// Forwards to the Revit data provider held by HostVM. This class adds no logic of its own
        /// here.
        /// </summary>
        public void MoveMouseToActiveViewAndLeftClick()
        {
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;
            rvtDataProvider.MoveMouseToActiveViewAndLeftClick();
        }

        /// <summary>
        /// The instance id is passed through as a string. Any parsing of it happens inside
        /// RvtDataProvider.
        /// </summary>
        public bool IsRvtElmntContainJoin(string rvtElmntInstId)
        {
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;
            return rvtDataProvider.IsRvtElmntContainJoin(rvtElmntInstId);
        }

        public void TestRvtUiDoc()
        {
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;
            rvtDataProvider.TestHostApp();
        }

        /// <summary>
        /// Reads a catalog file through IJsonSrv and maps only its CatalogInfo. If the read fails,
        /// the error is logged and the CatalogInfo of a freshly constructed Catalog is mapped
        /// instead, so callers get a default-valued model rather than an exception.
        /// </summary>
        public CatalogInfoM GetCatalogInfo(string fullPath)
        {
            Catalog catalog = new Catalog();
            try
            {
                catalog = HostApp.IHstApp.GetService<IJsonSrv>().Read<Catalog>(fullPath);
            }
            catch (Exception e)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR($"Ошибка при чтении файла каталога. {e.Message}");
            }
            // This line sits outside the try, so any exception thrown by Mapper.Map here still
            // reaches the caller.
            return Mapper.Map(catalog.CatalogInfo);
        }

        /// <summary>
        /// Reads the settings from the add-in's current directory. If anything inside the try
        /// fails, it logs the error and returns a new default AppSettingsM, so the caller always
        /// gets a non-null model.
        /// </summary>
        public AppSettingsM AppSettingsRead()
        {
            AppSettingsM appsettings = new AppSettingsM();
            try
            {
                IAppSettingsSrv appSettingsSrv = HostApp.IHstApp.GetService<IAppSettingsSrv>();
                AppSettings appSettings = appSettingsSrv.Read(HostApp.IHstApp.GetCurrentDir());
                appsettings = Mapper.Map(appSettings);
            }
            catch (Exception e)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR($"Ошибка при чтении файла. {e.Message}");
            }
            return appsettings;
        }

        /// <summary>
        /// Same as the parameterless overload, except that the settings file is looked up in
        /// assemblyDir rather than in HostApp's current directory. This is useful before the host
        /// directory is known.
        /// </summary>
        public AppSettingsM AppSettingsRead(String assemblyDir)
        {
            AppSettingsM appsettings = new AppSettingsM();
            try
            {
                IAppSettingsSrv appSettingsSrv = HostApp.IHstApp.GetService<IAppSettingsSrv>();
                AppSettings appSettings = appSettingsSrv.Read(assemblyDir);
                appsettings = Mapper.Map(appSettings);
            }
            catch (Exception e)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR($"Ошибка при чтении файла. {e.Message}");
            }
            return appsettings;
        }

        /// <summary>
        /// Unlike the read methods, this one has no try/catch. Failures from mapping or writing
        /// propagate to the caller, and the bool reflects only what IAppSettingsSrv.Write reports.
        /// </summary>
        public bool AppSettingsWrite(AppSettingsM model) 
        {
            IAppSettingsSrv appSettingsSrv = HostApp.IHstApp.GetService<IAppSettingsSrv>();
            var isWrite = appSettingsSrv.Write(Mapper.Map(model), HostApp.IHstApp.GetCurrentDir());
            return isWrite;
        }

        /// <summary>
        /// Errors raised inside the Revit command are logged and swallowed, so the caller cannot
        /// tell whether the command succeeded.
        /// </summary>
        public void RvtTestCmd(string msg)
        {
            try
            {
               HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.Test(msg);
            }
            catch (Exception e) 
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR("Ошибка команды в Revit: " + e.Message);
            }
        }

        /// <summary>
        /// Converts an Excel catalog, chosen by the user, into the encrypted JSON catalog of the
        /// active catalog. The steps are: pick the file, run the pre-checks, read the sheet into a
        /// DataTable, build a Catalog with the active catalog's Excel configuration and unit
        /// definitions, overwrite it with Mapper.OverwriteCatalog, then write it. With isSaveByPath
        /// a save dialog chooses the target; otherwise the existing catalog file is overwritten in
        /// place. Every exception is logged rather than rethrown.
        /// </summary>
        public void CatConvertFromXlsxToJson(bool isSaveByPath)
        {
            try
            {
                IEncryptionSrv encryptionSrv = HostApp.IHstApp.GetService<IEncryptionSrv>();
                IXlsxSrv xlsxSrv = HostApp.IHstApp.GetService<IXlsxSrv>();
                IRvtDlgSrv rvtDlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();
                ILogSrv logSrv = HostApp.IHstApp.GetService<ILogSrv>();

                CatalogInfoM catalogInfoM = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo;
                string filePath = SelectFile();
                // An empty path means the dialog was cancelled or returned nothing. The method
                // logs the condition and stops before any file work.
                if (string.IsNullOrEmpty(filePath))
                {
                    logSrv.ERR("Ошибка файл не выбран");
                    return;
                }
                // The generated path is used only for the write-permission check in
                // CreateCopyOfXlsx. The workbook is still read from filePath below.
                string tmpTargetFile = GenerateTempPathOfFile(filePath);
                if (!CreateCopyOfXlsx(filePath, tmpTargetFile))
                {
                    throw new Exception("Не удалось создать копию файла: " + filePath + ", временная копия не создана");
                }

                // The stopwatch covers the catalog lookup, the Excel read and the merge, but not
                // the pre-checks or the write. The elapsed time is shown in the final info
                // message.
                Stopwatch clock = new Stopwatch();
                clock.Start();

                Catalog catalogMainService = GetCatalogById(catalogInfoM.Uid);
                // The sheet index, the start row and the column limit come from the active
                // catalog's stored configuration. An Excel file laid out differently from that
                // configuration is read according to the configuration anyway.
                ExcelConfiguration excelConfiguration = catalogMainService.CatalogInfo.CatalogConfiguration.ExcelConfiguration;
                List<CatalogUnitDefinition> catalogUnitDefinitions = catalogMainService.CatalogInfo.CatalogConfiguration.CatalogUnitDefinitions;
                DataTable xlsxDataTable = xlsxSrv.ExcelReadAndSaveDT(filePath, excelConfiguration.IndexShit, excelConfiguration.StartRow, excelConfiguration.MaxAmountColumns);
                Catalog catalogFromXlsx = xlsxSrv.ExcelToCatalog(xlsxDataTable, excelConfiguration, catalogUnitDefinitions);
                catalogFromXlsx = Mapper.OverwriteCatalog(catalogFromXlsx, catalogMainService);
                
                clock.Stop();

                // When isSaveByPath is true, the dialog opens in the current catalog's folder and
                // suggests its file name without extension. Otherwise the result replaces the
                // existing file.
                if (isSaveByPath)
                {
                    IRvtDlgSrv dlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();
                    string desc = "Каталог Revit (json)|*.cat.json";
                    string dlgResPath = dlgSrv.SaveFileDialogShow(desc, Path.GetDirectoryName(catalogMainService.CatalogInfo.CatalogFullPath), Path.GetFileNameWithoutExtension(catalogMainService.CatalogInfo.CatalogFullPath));
                    HostApp.IHstApp.GetService<IJsonSrv>().WriteEncryptedCat<Catalog>(encryptionSrv, catalogFromXlsx, dlgResPath);
                }
                else
                {
                    // If the catalog file no longer exists at its recorded path, nothing is
                    // written. The info message below is still shown.
                    if (File.Exists(catalogMainService.CatalogInfo.CatalogFullPath))
                    {
                        HostApp.IHstApp.GetService<IJsonSrv>().WriteEncryptedCat<Catalog>(encryptionSrv, catalogFromXlsx, catalogMainService.CatalogInfo.CatalogFullPath);
                    }
                }

                rvtDlgSrv.Info($"Старт конвертации: {clock.Elapsed}");
            }
            catch (Exception e)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR("Ошибка при конвертации из excel в json: " + e.Message);
            }
        }
        /// <summary>
        /// Builds a sibling path in the source file's folder by prefixing the file name with year,
        /// month, day and hour, joined by hyphens and without zero padding. For example, "cat.xlsx"
        /// becomes "&lt;year&gt;-&lt;month&gt;-&lt;day&gt;-&lt;hour&gt;-cat.xlsx". Two calls within
        /// the same hour for the same file give the same path.
        /// </summary>
        private string GenerateTempPathOfFile(string filePath)
        {
            string result = string.Empty;
            FileInfo mainFI = new FileInfo(filePath);
            string path = mainFI.Directory.FullName;
            string file = mainFI.Name;
            DateTime dateTime = DateTime.Now;
            string tmpFile = $"{dateTime.Year}-{dateTime.Month}-{dateTime.Day}-{dateTime.Hour}-{file}";
            result = Path.Combine(path, tmpFile);
            return result;
        }
        /// <summary>
        /// Returns the path chosen in the Excel file dialog. When nothing is selected, whatever
        /// SelectFileDialog left in the out parameter is returned, and the caller treats null or
        /// empty as cancelled.
        /// </summary>
        private string SelectFile()
        {
            IRvtDlgSrv dlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();
            string filePath = string.Empty;

            string desc = "Каталог Excel (xlsx)|*.xlsx";
            // The last argument is the default extension, and desc is the filter string in
            // "label|pattern" form.
            bool isSelected = dlgSrv.SelectFileDialog(out filePath, desc, ".xlsx");
           
            if (isSelected)
            {
                return filePath;
            }
            return filePath;
        }
        /// <summary>
        /// Runs the pre-checks for the conversion and returns false if any fails. The checks are:
        /// the source must exist, the source must open for exclusive read, and the target path must
        /// be creatable. The target is created and deleted immediately, so no file is left behind
        /// on success. Each failure is logged and shown as a warning, and the two later checks both
        /// run even if the first of them fails, so the user can see both warnings at once.
        /// </summary>
        private bool CreateCopyOfXlsx(string sourceFile, string targetFile) 
        {
            ILogSrv logSrv = HostApp.IHstApp.GetService<ILogSrv>();
            IRvtDlgSrv dlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();
            bool result = true;

            FileInfo sourceFi = new FileInfo(sourceFile);
            // A missing source returns at once, because the open tests below would only repeat the
            // same failure.
            if (!sourceFi.Exists)
            {
                var msg = $"Экселевский файл '{sourceFile}' не найден!";
                logSrv.ERR(nameof(CreateCopyOfXlsx) + ": " + msg);
                dlgSrv.Warning("Ошибка при конвертации xlsx-файла: " + msg);
                result = false;
                return result;
            }

            bool IsFileLocked = false;
            bool CanCreateTmpFile = false;

            try
            {
                // Opening with FileShare.None succeeds only if no other process has the workbook
                // open. The stream is disposed straight away, so the test leaves no handle behind.
                FileStream testFS = File.Open(sourceFile, FileMode.Open, FileAccess.Read, FileShare.None);
                testFS.Dispose();
                IsFileLocked = true;
            }
            catch (IOException exception)
            {
                logSrv.ERR(nameof(CreateCopyOfXlsx) + ": " + exception.Message);
                // Only IOException is caught. An access-denied error surfaces as
                // UnauthorizedAccessException, which propagates out of this method to the catch in
                // CatConvertFromXlsxToJson.
                IsFileLocked = false;
            }

            try
            {
                // File.OpenWrite creates the target if it is missing. The file is deleted right
                // after the stream is closed, so only the ability to create it is tested.
                FileStream testFS = File.OpenWrite(targetFile);
                testFS.Dispose();
                File.Delete(targetFile);
                CanCreateTmpFile = true;
            }
            catch (IOException exception)
            {
                logSrv.ERR(nameof(CreateCopyOfXlsx) + ": " + exception.Message);
                CanCreateTmpFile = false;
            }


            // A false flag here means the exclusive open above threw.
            if (!IsFileLocked)
            {
                dlgSrv.Warning("Ошибка при конвертации xlsx-файла: Экселевский каталог '" + sourceFile + "' занят другим процессом.");
                result = false;
            }
            if (!CanCreateTmpFile) 
            { 
                dlgSrv.Warning("Ошибка при конвертации xlsx-файла: Нет прав для создания временного папки с экселевским каталогом '" + targetFile + "'.");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The LoadUnitsRvtCatalog, GetUnitsRvtCatalog, LoadAllCatalogs and catalog lookup methods
        /// that follow forward straight to ICatalogSrv, with no error handling added here.
        /// </summary>
        public UnitsRvtCatalogM LoadUnitsRvtCatalog(string fileFullPass)
        {
            return HostApp.IHstApp.GetService<ICatalogSrv>().LoadUnitsRvtCatalog(fileFullPass);
        }

        public UnitsRvtCatalogM GetUnitsRvtCatalog()
        {
            return HostApp.IHstApp.GetService<ICatalogSrv>().GetUnitsRvtCatalog();
        }

        public void LoadAllCatalogs(string libFullPath)
        {
            HostApp.IHstApp.GetService<ICatalogSrv>().LoadAllCatalogs(libFullPath);
        }

        public void UpdateCatalogUnitDefinitions(CatalogInfoM catalogInfoM)
        {
            HostApp.IHstApp.GetService<ICatalogSrv>().UpdateCatalogUnitDefinitions(catalogInfoM);
        }

        public CatalogM GetCatalogMById(string catalogId)
        {
            return HostApp.IHstApp.GetService<ICatalogSrv>().GetCatalogMById(catalogId);
        }

        /// <summary>
        /// Returns the domain Catalog, while GetCatalogMById returns the UI model. Callers that
        /// later write the catalog back to disk, as several methods here do, use this form.
        /// </summary>
        public Catalog GetCatalogById(string catalogId)
        {
            return HostApp.IHstApp.GetService<ICatalogSrv>().GetCatalogById(catalogId);
        }

        public List<CatalogInfoM> GetCatalogInfoColl()
        {
            return HostApp.IHstApp.GetService<ICatalogSrv>().GetCatalogInfoColl(); ;
        }

        /// <summary>
        /// Like the other Revit command wrappers here, failures are logged and not rethrown.
        /// </summary>
        public void ExportProjElements(object rvtUiDoc, string catalogUid)
        {
            try
            {
                HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.ExportProjElements(rvtUiDoc, catalogUid);
            }
            catch (Exception e) 
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR("Ошибка команды в Revit: " + e.Message);
            }
        }

        public void ExportSelectedElements(object rvtUiDoc)
        {
            try
            {
                HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.ExportSelectedElements(rvtUiDoc);
            }
            catch (Exception e)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR("Ошибка команды в Revit: " + e.Message);
            }
        }

        /// <summary>
        /// The active catalog's Uid is added here, so the Revit side always updates data against
        /// the catalog currently selected in the UI.
        /// </summary>
        public void GetActiveRvtDocSelection(string itemId, RvtCmdType rvtCmdType)
        {
            string catalogId = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
            HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.UpdateCatalogData(catalogId, itemId, rvtCmdType);
        }

        public void UpdateCatalogDataById(string itemId, List<long> instIds, RvtCmdType rvtCmdType)
        {
            string catalogId = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
            HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.UpdateCatalogDataById(catalogId, itemId, instIds, rvtCmdType);
        }

        /// <summary>
        /// First gets the selected elements under the active catalog, then passes them back to the
        /// same provider together with the catalog id, so both steps see the same selection.
        /// </summary>
        public void GetRvtSelectedItemsProps()
        {
            string catalogId = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;
            List<object> elements = rvtDataProvider.GetRvtElements(GetRvtElementsRule.SelectedRvtElmnts, catalogId);
            HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.GetRvtSelectedItemsProps(catalogId, elements);
        }

        /// <summary>
        /// Highlights the given element ids. The final false is passed unconditionally, unlike the
        /// with-data and without-data variants, which take that flag from the app settings.
        /// </summary>
        public void OnShowSelectedOnRevit(List<long> elementIds)
        {
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;
            MainVM projectVM = HostApp.IHstApp.GetService<MainVM>();
            rvtDataProvider.ShowSelectedElmnts(elementIds, RvtCmdType.Selected, projectVM.ActiveCatalogInfo.Uid, false);
        }

        public void OnShowSelectectedTypeOnRevit(List<long> elementIds)
        {
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;
            MainVM projectVM = HostApp.IHstApp.GetService<MainVM>();
            rvtDataProvider.ShowSelectedElmnts(elementIds, RvtCmdType.TypeSelect, projectVM.ActiveCatalogInfo.Uid, false);
        }

        /// <summary>
        /// Every object returned for the AsigmentedRvtElmnts rule is cast to a Revit Element, so a
        /// non-Element entry would throw InvalidCastException. The ids are unwrapped to long
        /// through ElementId.Value before being shown.
        /// </summary>
        public void OnShowRevitItemsWithData()
        {
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            HostVM hostVM = HostApp.IHstApp.GetService<HostVM>();
            List<object> rvtElements = hostVM.RvtDataProvider.GetRvtElements(GetRvtElementsRule.AsigmentedRvtElmnts, mainVM.ActiveCatalogInfo.Uid);
            List<long> elementIds = new List<long>();
            foreach (RevitAPI.Element item in rvtElements)
            {
                elementIds.Add(item.Id.Value);
            }

            RevitAPIUI.UIApplication app = hostVM.RvtDataProvider.RvtUIApp;
            hostVM.RvtDataProvider.ShowSelectedElmnts(elementIds, RvtCmdType.Selected, mainVM.ActiveCatalogInfo.Uid, mainVM.AppSettings.IsOnSelectShowOrSelectElements);
        }

        /// <summary>
        /// Collects the elements that carry a shared-parameter rule whose CatalogElementId equals
        /// catElmntId, using an ordinal case-sensitive comparison. Access is dynamic and bound at
        /// runtime, so every item must expose SharedParametersRules and an Id convertible to long,
        /// or a binder exception is thrown.
        /// </summary>
        public void OnShowRvtItemsByCatId(string catElmntId)
        {
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            HostVM hostVM = HostApp.IHstApp.GetService<HostVM>();
            List<object> rvtElements = hostVM.RvtDataProvider.GetRvtElements(GetRvtElementsRule.SpExtCatElmntIdRvtElmnts, mainVM.ActiveCatalogInfo.Uid);
            List<long> elementIds = new List<long>();
            foreach (dynamic item in rvtElements)
            {
                foreach (var param1 in item.SharedParametersRules)
                {
                    if (((string)param1.CatalogElementId).Equals(catElmntId))
                    {
                        // An element is added once for every matching rule, so an element with
                        // several rules for the same catalog id appears more than once in the
                        // list.
                        elementIds.Add(item.Id);
                    }
                }
            }
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;
            rvtDataProvider.ShowSelectedElmnts(elementIds, RvtCmdType.Selected, mainVM.ActiveCatalogInfo.Uid, false);
        }

        /// <summary>
        /// Mirrors OnShowRevitItemsWithData, using the WithoutDataRvtElmnts rule. The settings flag
        /// decides the last argument of ShowSelectedElmnts in the same way.
        /// </summary>
        public void OnShowRevitItemsWithoutData()
        {
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            HostVM hostVM = HostApp.IHstApp.GetService<HostVM>();
            List<object> rvtElements = hostVM.RvtDataProvider.GetRvtElements(GetRvtElementsRule.WithoutDataRvtElmnts, mainVM.ActiveCatalogInfo.Uid);
            List<long> elementIds = new List<long>();
            foreach (RevitAPI.Element item in rvtElements)
            {
                elementIds.Add(item.Id.Value);
            }
            RevitAPIUI.UIApplication app = hostVM.RvtDataProvider.RvtUIApp;
            RevitAPIUI.UIDocument uiDoc = app.ActiveUIDocument;
            hostVM.RvtDataProvider.ShowSelectedElmnts(elementIds, RvtCmdType.Selected, mainVM.ActiveCatalogInfo.Uid, mainVM.AppSettings.IsOnSelectShowOrSelectElements);
        }

        /// <summary>
        /// Removes one catalog id link from one Revit object under the active catalog. The actual
        /// change is made by RvtDataProvider.UnlinkCatData.
        /// </summary>
        public void UnlinkCatalogData(long rvtObjId, string elvadexCatIdForRemove)
        {
            RevitAPIUI.UIApplication app = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.RvtUIApp;
            RevitAPI.Document doc = app.ActiveUIDocument.Document;
            string catalogId = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
            HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.UnlinkCatData(rvtObjId, elvadexCatIdForRemove, catalogId);
        }

        /// <summary>
        /// The observable collection is copied to a List before export, so later UI changes to
        /// calculateItemMs do not affect the export in progress.
        /// </summary>
        public bool ExportCalculateItemToExcel(string fileFullPath, ObservableCollection<CalculateItemM> calculateItemMs, string calctTime, string progectName)
        {
            return HostApp.IHstApp.GetService<IXlsxSrv>().ExportCalculateItemToExcel(fileFullPath, calculateItemMs.ToList(), calctTime, progectName);
        }

        /// <summary>
        /// Unlike the export above, this call returns nothing, so callers get no success flag.
        /// </summary>
        public void ExportReutToExcel(string fileFullPath, DataTable dataReut, string calctTime, string progectName) 
        {
           HostApp.IHstApp.GetService<IXlsxSrv>().ExportReutToExcel(fileFullPath, dataReut, calctTime, progectName);
        }

        /// <summary>
        /// Uses the same Result1 step as Calculte, but only for the SelectedElmnts rule and without
        /// CalculateData. The per-element results are then mapped to the items shown for the
        /// selection.
        /// </summary>
        public ObservableCollection<SelectedCatalogItemM> GetCatElmsFromSelectedRvtObject()
        {
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            List<object> rvtElementMs = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.GetRvtElements(GetRvtElementsRule.SelectedElmnts, mainVM.ActiveCatalogInfo.Uid);
            List<object> result1s = HostApp.IHstApp.GetService<ICatalogCalculationSrv>().Result1(rvtElementMs);

            return Mapper.MapToSelectedCatItems(result1s);
        }

        /// <summary>
        /// Despite the wording of its name, the GetRvtElementsRule.All rule decides which elements
        /// are returned, not the current selection.
        /// </summary>
        public List<object> GetAllRvtSelectedElmnts()
        {
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;
            List<object> rvtElementMs = rvtDataProvider.GetRvtElements(GetRvtElementsRule.All, mainVM.ActiveCatalogInfo.Uid);
            return rvtElementMs;
        }

        /// <summary>
        /// Builds the parameters a catalog unit can draw its value from. With onlyPossibles set and
        /// a unit type of Length or Area, matched case-insensitively, a single built-in parameter
        /// with conversion factor 1 is returned and Revit is not queried. Otherwise the possible
        /// parameters are read from the document, filtered by the unit when onlyPossibles is set,
        /// and then mapped.
        /// </summary>
        public ObservableCollection<ParameterM> GetPossibleParams(string rvtInstElmntUId, string rvtTypeElmntUId, UnitsCatalogM _unitsCatalog, bool onlyPossibles = false)
        {
            ICatalogCalculationSrv calculationSrv = HostApp.IHstApp.GetService<ICatalogCalculationSrv>();
            RevitAPIUI.UIApplication app = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.RvtUIApp;
            RevitAPI.Document doc = app.ActiveUIDocument.Document;

            List<RevitAPI.Parameter> rvtParams = new List<RevitAPI.Parameter>();
            if (onlyPossibles)
            {

                // For example, a type of "length" also matches, because the comparison ignores
                // case.
                if (_unitsCatalog.UnitsRvt.Type.Equals("Length", StringComparison.OrdinalIgnoreCase))
                {
                    ParameterM parameterM = new();
                    parameterM.ParameterName = "Length";
                    parameterM.StringValue = "Длина";
                    parameterM.IsBuiltInParameter = true;
                    parameterM.ConvertParamValue = 1;
                    parameterM.Rvt_Mapping = "Length";
                    ObservableCollection<ParameterM> parameterMs = new ObservableCollection<ParameterM>() { parameterM };
                    return parameterMs;
                }
                if (_unitsCatalog.UnitsRvt.Type.Equals("Area", StringComparison.OrdinalIgnoreCase))
                {
                    ParameterM parameterM = new();
                    parameterM.ParameterName = "Area";
                    parameterM.StringValue = "Площадь";
                    parameterM.IsBuiltInParameter = true;
                    parameterM.ConvertParamValue = 1;
                    parameterM.Rvt_Mapping = "Area";
                    ObservableCollection<ParameterM> parameterMs = new ObservableCollection<ParameterM>() { parameterM };
                    return parameterMs;
                }

                // The true flag together with _unitsCatalog asks the calculation service for the
                // filtered list. The else branch asks for the unfiltered one.
                rvtParams = calculationSrv.GetPossibleParams(doc, rvtInstElmntUId, rvtTypeElmntUId, true, _unitsCatalog);
            }
            else
            {
                rvtParams = calculationSrv.GetPossibleParams(doc, rvtInstElmntUId, rvtTypeElmntUId);
            }

            // For Length and Area, the unit type name is the mapping key. For any other type, the
            // per-version Revit mapping from CalculationUnit is used, in both cases together with
            // the correction formula.
            if (_unitsCatalog.UnitsRvt.Type.Equals("Area", StringComparison.OrdinalIgnoreCase) || _unitsCatalog.UnitsRvt.Type.Equals("Length", StringComparison.OrdinalIgnoreCase))
            {
                return Mapper.Map(rvtParams, _unitsCatalog.UnitsRvt.Type, _unitsCatalog.CalculationUnit.CorrectionFormula);
            }
            else
            {
                return Mapper.Map(rvtParams, _unitsCatalog.CalculationUnit.Rvt_mapping_per_version, _unitsCatalog.CalculationUnit.CorrectionFormula);
            }
        }

        /// <summary>
        /// Passes the active document and the active catalog's Uid along, so the check is always
        /// made against the catalog currently selected.
        /// </summary>
        public bool IsRvtElmntContainCatElmnt(RvtCmdType rvtCmdType, string rvtElmntId, string catElmntId)
        {
            ICatalogCalculationSrv calculationSrv = HostApp.IHstApp.GetService<ICatalogCalculationSrv>();
            RevitAPIUI.UIApplication app = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.RvtUIApp;
            RevitAPI.Document doc = app.ActiveUIDocument.Document;
            string catalogId = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
            return calculationSrv.IsRvtElmntContainCatElmnt(doc, rvtCmdType, rvtElmntId, catElmntId, catalogId);
        }

        public CatalogElement GetCatElmntFromRvtElmnt(RvtCmdType rvtCmdType, string rvtElmntInstId, string catElmntId)
        {
            ICatalogCalculationSrv calculationSrv = HostApp.IHstApp.GetService<ICatalogCalculationSrv>();
            RevitAPIUI.UIApplication app = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.RvtUIApp;
            RevitAPI.Document doc = app.ActiveUIDocument.Document;
            string catalogId = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
            return calculationSrv.GetCatElmntFromRvtElmnt(doc, rvtCmdType, rvtElmntInstId, catElmntId, catalogId);
        }

        /// <summary>
        /// The document fetched here is not passed on. UpdateCatData receives only the command
        /// type, the element, the id and the catalog id.
        /// </summary>
        public void UpdateRvtElmntColl(RvtCmdType rvtCmdType, CatalogElement catElmnt, string rvtElmntInstId)
        {
            RevitAPIUI.UIApplication app = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.RvtUIApp;
            RevitAPI.Document doc = app.ActiveUIDocument.Document;
            string catalogId = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
            HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.UpdateCatData(rvtCmdType, catElmnt, rvtElmntInstId, catalogId);
        }

        /// <summary>
        /// Fetches the metadata and the data of a catalog from the web service, then finds the
        /// local catalog with the same Uid. If that local catalog is newer according to
        /// IsNewerCatalog and the user agrees, the new info and data are merged into it, a backup
        /// is taken, and the file is overwritten. The method returns true only when that save
        /// completes. A missing local catalog, a refusal by the user, no update, or any exception
        /// all return false.
        /// </summary>
        public bool UpdataCatalogByWeb()
        {
            IRvtDlgSrv rvtDlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();
            IEncryptionSrv encryptionSrv = HostApp.IHstApp.GetService<IEncryptionSrv>();

            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();

            try
            {
                IWebServiceSrv webServiceSrv = HostApp.IHstApp.GetService<IWebServiceSrv>();
                var newCatalogInfo = webServiceSrv.GetCatalogMetadata();
                // Both web calls are made before the local lookup, so a catalog that is not loaded
                // still costs two requests.
                var newCatalog = webServiceSrv.GetCatalogData();

                var oldCatalog = HostApp.IHstApp.GetService<ICatalogSrv>().GetCatalogById(newCatalogInfo.Uid);

                if (oldCatalog == null )
                {
                    mainVM.StatusBar.Message = "Каталог отсутсвует в графическом интрефейсе.";
                    return false;
                }

                if (oldCatalog.CatalogInfo.IsNewerCatalog(newCatalogInfo))
                {
                    // If the user answers No, the method falls through to the final return false
                    // without setting a status message.
                    if (rvtDlgSrv.QuestionYesNo($"Доступна более новая версия каталога: {newCatalogInfo.Name} " +
                                                $"V: {newCatalogInfo.Version} Дата публикации: {newCatalogInfo.CreatedDate}"))
                    {
                        //Установка данных полученных с WebApi в Метаданные каталога которая уже имеется. 
                        var finalCatalog = MergeNewCatalogInFoToOldCatalog(newCatalogInfo, newCatalog, oldCatalog);

                        // The backup is taken before the overwrite, so a write that fails partway
                        // still leaves a copy of the previous file.
                        CatalogHelper.SaveToBackup(finalCatalog.CatalogInfo.CatalogFullPath);
                        HostApp.IHstApp.GetService<IJsonSrv>().WriteEncryptedCat(encryptionSrv, finalCatalog, finalCatalog.CatalogInfo.CatalogFullPath);

                        rvtDlgSrv.Info("Обновление каталога выполнено успешно");
                        mainVM.StatusBar.Message = "Обновление каталога выполнено успешно";
                        return true;
                    }
                }
                else
                {
                    rvtDlgSrv.Info("Обновлений каталога нет, используется последняя версия.");
                    mainVM.StatusBar.Message = $"Установлена самая последняя версия каталога";
                }
            }
            catch (Exception e)
            {
                rvtDlgSrv.Warning("Обновление каталога не выполнено.");
                HostApp.IHstApp.GetService<ILogSrv>().ERR($"UpdateCatalogByWeb(): Ошибка при обновлении каталога {e.Message}");
            }

            return false;
        }

        /// <summary>
        /// Updates oldCatalog in place and returns that same object. Name, version, creation date,
        /// description and Data are taken from the web, while fields such as CatalogFullPath and
        /// the catalog configuration are kept. The file is therefore written back to the same path
        /// with the same Excel and unit settings.
        /// </summary>
        Catalog MergeNewCatalogInFoToOldCatalog(CatalogInfo newCatalogInfo, Catalog newCatalog, Catalog oldCatalog)
        {
            oldCatalog.CatalogInfo.Name = newCatalogInfo.Name;
            oldCatalog.CatalogInfo.Version = newCatalogInfo.Version;
            oldCatalog.CatalogInfo.CreatedDate = newCatalogInfo.CreatedDate;
            oldCatalog.CatalogInfo.Description = newCatalogInfo.Description;
            oldCatalog.Data = newCatalog.Data;

            return oldCatalog;
        }

        /// <summary>
        /// Wraps the service list in a new ObservableCollection, so changes to the returned
        /// collection do not reach the service's list.
        /// </summary>
        public ObservableCollection<TreeItemM> GetCatItemById(string _itemId)
        {
            ICatalogSrv catalogSrv = HostApp.IHstApp.GetService<ICatalogSrv>();
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            List<TreeItemM> treeItemM = catalogSrv.GetCatItemCollById(mainVM.ActiveCatalogInfo.Uid, _itemId);
            return new ObservableCollection<TreeItemM>(treeItemM);
        }

        /// <summary>
        /// Saves the mapping rules of all elements assigned to the active catalog to an encrypted
        /// .rcm file. The suggested name is the document name, a hyphen, and the catalog name. The
        /// current LanguageType is stamped into the rules so that ImportRvtMap can refuse a file
        /// made for another distribution.
        /// </summary>
        public void ExportRvtMap()
        {
            IRvtDlgSrv dlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();

            var mainVM = HostApp.IHstApp.GetService<MainVM>();
            string desc = "Файл правил каталога id-mapping (rcm)|*.rcm";
            string resPath = dlgSrv.SaveFileDialogShow(desc, ".rcm", MainVM.CurDocument.GetDocNameWithoutExtension() + "-" + mainVM.ActiveCatalogInfo.Name);

            // An empty path means the save dialog was cancelled, and nothing is collected or
            // written.
            if (!string.IsNullOrEmpty(resPath))
            {
                var hostVM = HostApp.IHstApp.GetService<HostVM>();
                List<object> reles = hostVM.RvtDataProvider.GetRvtElements(GetRvtElementsRule.AsigmentedRvtElmnts, mainVM.ActiveCatalogInfo.Uid);
                MappingRules mappingRules = hostVM.RvtDataProvider.GetRvtMaping(reles, mainVM.ActiveCatalogInfo.Uid);
                mappingRules.LanguageType = MainVM.LanguageType;
                // The status message is set before the write below, so it appears even when
                // WriteEncryptedCat then throws.
                mainVM.StatusBar.Message = $"Сохранен файл правил id-mapping для {mappingRules.RuleElements.Count} элементов";

                IEncryptionSrv encryptionSrv = HostApp.IHstApp.GetService<IEncryptionSrv>();
                HostApp.IHstApp.GetService<IJsonSrv>().WriteEncryptedCat(encryptionSrv, mappingRules, resPath);
            }
        }

        /// <summary>
        /// Each assigned element is cast to a Revit Element before the list is handed over, so a
        /// non-Element entry throws InvalidCastException before any setting is removed.
        /// </summary>
        public void RemoveAllRvtMapSettings()
        {
            var mainVM = HostApp.IHstApp.GetService<MainVM>();
            var hostVM = HostApp.IHstApp.GetService<HostVM>();
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;

            List<object> reles = hostVM.RvtDataProvider.GetRvtElements(GetRvtElementsRule.AsigmentedRvtElmnts, mainVM.ActiveCatalogInfo.Uid);
            List<RevitAPI.Element> result = new List<RevitAPI.Element>();

            reles.ForEach(x => result.Add((RevitAPI.Element)x));
            rvtDataProvider.RemoveAllRvtMapSettings(result, mainVM.ActiveCatalogInfo.Uid);
        }

        /// <summary>
        /// Reads an encrypted .rcm rule file chosen by the user and applies it to the elements that
        /// the NotAsigmentedRvtElmnts rule returns for the active catalog. A file whose
        /// LanguageType differs from the running one is refused with a warning, and nothing is
        /// changed.
        /// </summary>
        public void ImportRvtMap()
        {
            IRvtDlgSrv dlgSrv = HostApp.IHstApp.GetService<IRvtDlgSrv>();
            IJsonSrv jsonSrv = HostApp.IHstApp.GetService<IJsonSrv>();
            var mainVM = HostApp.IHstApp.GetService<MainVM>();
            string catId = mainVM.ActiveCatalogInfo.Uid;
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;

            string desc = "Файл правил каталога id-mapping (rcm)|*.rcm";
            bool isSelected = dlgSrv.SelectFileDialog(out string filePath, desc, ".rcm");

            if (isSelected)
            {
                IEncryptionSrv encryptionSrv = HostApp.IHstApp.GetService<IEncryptionSrv>();
                MappingRules mappingRules = jsonSrv.ReadEncryptedCat<MappingRules>(encryptionSrv, filePath);

                // Equals is called on the value read from the file, so a file without a
                // LanguageType would throw NullReferenceException here instead of showing the
                // warning.
                if (!mappingRules.LanguageType.Equals(MainVM.LanguageType))
                {
                    dlgSrv.Warning($"Файл карты каталога создан для другого типа дистрибутива {mappingRules.LanguageType}");
                }
                else
                {
                    List<object> rvtElements = rvtDataProvider.GetRvtElements(GetRvtElementsRule.NotAsigmentedRvtElmnts, catId);
                    rvtDataProvider.ImportCatData(mappingRules, rvtElements, catId);
                    mainVM.StatusBar.Message = $"Загружен файл правил id-mapping для {mappingRules.RuleElements.Count} элементов";
                }
            }
        }

        /// <summary>
        /// Looks up, among the elements assigned to the active catalog, the catalog items that
        /// belong to the given undeclared catalog id. The ids come from the fourth slot of
        /// Calculte's result. The lookup is done by the static RvtDataAccess helper against the
        /// active UI document.
        /// </summary>
        public List<NotDeclaredCatItem> GetNotDeclaredCatItemColl(string notDeclaredCatId)
        {
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;
            string catalogId = HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid;
            List<object> rvtElmnts = rvtDataProvider.GetRvtElements(GetRvtElementsRule.AsigmentedRvtElmnts, catalogId);
            List<NotDeclaredCatItem> NotDeclaredCatItems = RvtDataAccess.GetCatFromRvtElmnts(rvtDataProvider.RvtUIApp.ActiveUIDocument, rvtElmnts, catalogId, notDeclaredCatId);
            return NotDeclaredCatItems;
        }

        /// <summary>
        /// Reloads every catalog under the catalogs root of the settings in use (a relative root is
        /// under the add-in directory, as MainVM takes it).
        /// </summary>
        public void LoadCatalogDataCmd()
        {
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            // Path.Combine returns CatalogsRootPath unchanged when that path is rooted, so an
            // absolute setting bypasses the add-in directory.
            LoadAllCatalogs(Path.Combine(HostApp.IHstApp.GetCurrentDir(), mainVM.AppSettings.CatalogsRootPath));
        }

        /// <summary>
        /// This and CalculateRvtInstanceItem pass the active document to the calculation service.
        /// Any changes to the document are made by that service.
        /// </summary>
        public void CalculateRvtTypeItem(IList<SelectedTreeViewItemM> childs, string decCatUID, long rvtObjId, string catId)
        {
            RevitAPI.Document doc = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.RvtUIApp.ActiveUIDocument.Document;
            HostApp.IHstApp.GetService<ICatalogCalculationSrv>().CalculateRvtTypeItem(childs, doc, decCatUID, rvtObjId, catId);
        }

        public void CalculateRvtInstanceItem(long rvtObjId, IList<CatalogIdM> _catalogIds, string decCatUID)
        {
            RevitAPI.Document doc = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider.RvtUIApp.ActiveUIDocument.Document;
            HostApp.IHstApp.GetService<ICatalogCalculationSrv>().CalculateRvtInstanceItem(rvtObjId, _catalogIds, doc, decCatUID);
        }

        /// <summary>
        /// Writes the name, description and version of the active catalog into its file.
        /// </summary>
        public void UpdateCatalogInfo(string name, string description, string version)
        {
            // The loaded catalog object is changed before writing, so the new values are visible
            // to other readers of that object even if the write below fails.
            Catalog catalog = GetCatalogById(HostApp.IHstApp.GetService<MainVM>().ActiveCatalogInfo.Uid);
            catalog.CatalogInfo.Name = name;
            catalog.CatalogInfo.Description = description;
            catalog.CatalogInfo.Version = version;
            IEncryptionSrv encryptionSrv = HostApp.IHstApp.GetService<IEncryptionSrv>();
            HostApp.IHstApp.GetService<IJsonSrv>().WriteEncryptedCat(encryptionSrv, catalog, catalog.CatalogInfo.CatalogFullPath);
        }

        /// <summary>
        /// Deletes the catalog's file, after a backup, and reloads the catalogs from its folder.
        /// </summary>
        public bool DeleteCatalog(string catUID)
        {
            try
            {
                // A Uid that is not found returns false before any file is touched.
                Catalog catalog = GetCatalogById(catUID);
                if (catalog == null)
                    return false;
                string path = catalog.CatalogInfo.CatalogFullPath;
                CatalogHelper.SaveToBackup(path);
                File.Delete(path);
                // Reloading from the deleted file's folder removes the deleted catalog from the
                // loaded set.
                LoadAllCatalogs(Path.GetDirectoryName(path));
                return true;
            }
            catch (Exception e)
            {
                HostApp.IHstApp.GetService<ILogSrv>().ERR($"DeleteCatalog(): {e.Message}");
                return false;
            }
        }

        public string GetRvtMapSchemaGuid()
        {
            return SD.RVT_DATA_SCHEMA_NAME;
        }

        public string GetRvtMapFieldGuid()
        {
            return SD.RVT_DATA_FIELD_NAME;
        }

        public string GetRvtMapFieldName()
        {
            return SD.RVT_DATA_FIELD_DOC;
        }

        /// <summary>
        /// Adds the active catalog's Uid to the copy request, so the catalog data that goes along
        /// with the copied elements refers to the catalog currently selected.
        /// </summary>
        public void CopyElements(RevitAPI.View sourceView, List<RevitAPI.ElementId> elementsToCopy)
        {
            RvtDataProvider rvtDataProvider = HostApp.IHstApp.GetService<HostVM>().RvtDataProvider;
            MainVM mainVM = HostApp.IHstApp.GetService<MainVM>();
            rvtDataProvider.CopyElements(mainVM.ActiveCatalogInfo.Uid, sourceView, elementsToCopy);
        }
    }
}
