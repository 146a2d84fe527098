/*
 * Contracts of the service layer: logging, encryption, settings, mapping rules, files, a web
 * service, spreadsheets, JSON and dialogs. JsonSrv and RvtDlgSrv implement IJsonSrv and
 * IRvtDlgSrv. The encrypted-catalog methods of IJsonSrv receive an IEncryptionSrv per call, so
 * catalog files pass through EncryptCatalog on write and DecryptCatalog on read.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using TCADCATCOM.DL.Models;
using TCADCATCOM.DL.Models.CalcSettings;
using TCADCATCOM.PL.Models;

namespace TCADCATCOM.SL
{
    public interface ILogSrv
    {
        void FAT(string msg);
        void WRN(string msg);
        void DBG(string msg);
        void INF(string msg);
        /// <summary>
        /// Only ERR takes the extra flag, and it defaults to false when a caller leaves it out.
        /// </summary>
        void ERR(string msg, bool sendClientMsg = false);
    }

    public interface IEncryptionSrv
    {
        string DecryptCatalog_test(string fileData);
        /// <summary>
        /// JsonSrv uses EncryptCatalog and DecryptCatalog as a pair, so a file written with
        /// WriteEncryptedCat reads back only if DecryptCatalog undoes EncryptCatalog.
        /// </summary>
        string EncryptCatalog(string strFileData);
        string DecryptCatalog(string fileData);
        /// <summary>
        /// Unlike the catalog pair, these take the salt, initial vector and password from the
        /// caller on every call.
        /// </summary>
        string EncryptString(string strEncryptData, string salt, string initialVector, string password);
        string DecryptString(string strDecryptData, string salt, string initialVector, string password);
    }

    public interface IAppSettingsSrv
    {
        /// <summary>
        /// Both calls take from the caller the folder to work in, and Write reports its outcome as
        /// a bool.
        /// </summary>
        AppSettings Read(string assemblyDirectory);
        bool Write(AppSettings model, string assemblyDirectory);
    }

    public interface ICalcMapinRulesSrv
    {
        void LoadMapingFile();
        void SaveMappingRules();
        MappingRules GetMapingFile();
        void AddNewRule(RuleElement ruleElement);
        RuleElement FindRuleElement(string categoryName, string familyName, string typeName);
        RuleElement FindRuleElementByTypeUID(string rvtTypeUID);
    }

    public interface IFileSrv
    {
        List<TreeFileSysData> GetFolderContent(DirectoryInfo rootDir);
        void ImageToBase64();
        void CatDecryptToJson();
        void JsonEncryptToCat();
    }

    public interface IWebServiceSrv
    {
        Catalog GetCatalogData();
        CatalogInfo GetCatalogMetadata();
    }

    public interface IXlsxSrv
    {
        DataTable DeletecolumnInExcel(DataTable dtExcel, int cellIndex);
        DataTable ExcelReadAndSaveDT(string fileName, int indexSheet, int firstRow, int maxAmountColumns);
        Catalog ExcelToCatalog(DataTable dataTable, ExcelConfiguration xlsxConf, List<CatalogUnitDefinition> catalogUnitDefinitions);
        string ExcelWrite(DataTable dtExcel, string outputFileName, string sheetName);
        DataTable RemoveEmptyLines(DataTable dtExcel);
        DataTable UpdateHeaderName(DataTable dtExcel, int cellIndex, string newCellName);
        bool ExportCalculateItemToExcel(string fileFullPath, List<CalculateItemM> calculateItemMs, string calcTime, string progectName);
        void ExportReutToExcel(string fileFullPath, DataTable dataTblReut, string calcTime, string progectName);
        List<string> GetSheetsList(string fileFullPath);
        List<string> GetExcelRow(string fileFullPath, string sheetName, int rowNumber);
        List<List<string>> GetExcelSheetData(string fileFullPath, string sheetName);
    }

    public interface IJsonSrv
    {
        /// <summary>
        /// JsonSrv implements these: Read and ReadStr both go through DeserializeObject, and only
        /// Write turns failures into false.
        /// </summary>
        T Read<T>(string filePath);
        T ReadStr<T>(string json);
        T DeserializeObject<T>(string json);
        bool Write<T>(T model, string filePath);
        bool WriteEncryptedCat<T>(IEncryptionSrv encryptionSrv, T model, string filePath);
        T ReadEncryptedCat<T>(IEncryptionSrv encryptionSrv, string filePath);
    }

    public interface IRvtDlgSrv
    {
        void Info(string msg, string title = "");
        void Warning(string msg, string title = "");
        void Error(string msg, string title = "");
        bool QuestionYesNo(string msg, string title = "");
        /// <summary>
        /// RvtDlgSrv implements these: the first text is a title, or a filter when it contains '|'.
        /// The second is a '.ext' default extension or a folder, and the result is empty on cancel.
        /// </summary>
        string SaveFileDialogShow(string titleOrFilter, string dirOrExtension, string fileName);
        bool SelectFileDialog(out string filePath, string titleOrFilter, string filterOrExtension);
        string SelectFolder(string initialDirectory);
    }
}
