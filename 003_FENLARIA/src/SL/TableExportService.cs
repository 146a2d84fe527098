/*
 * Reads a spreadsheet file into rows of raw cell values, and writes a sequence of objects to .xlsx
 * or .csv through MiniExcel. After an export it can open the target folder in Explorer. Any
 * failure is rethrown as a plain Exception whose message begins with translated text from
 * ResourceEmbeddedSrv.
 */
using MiniExcelLibs;
using MiniExcelLibs.Attributes;
using MiniExcelLibs.OpenXml;
using System.Diagnostics;
using System.IO;
namespace FENLARIA.SL
{
    public class TableExportService : ITableExportService
    {
        public List<List<object>> ImportTable(string filePath)
        {
            var data = new List<List<object>>();
            try
            {
                // A missing file gives an empty list instead of an error.
                if (!File.Exists(filePath))
                {
                    return data;
                }

                // With the header flag off, the first row is returned as ordinary data rather than
                // as column names.
                var rows = MiniExcel.Query(filePath, false).ToList();

                foreach (var row in rows)
                {
                    var rowData = new List<object>();
                    foreach (var cell in row)
                    {
                        rowData.Add(cell.Value);
                    }
                    data.Add(rowData);
                }

            }
            catch (Exception ex)
            {
                // Wrapping keeps only the translated prefix, the path and the inner message. The
                // original exception type and stack are not kept.
                throw new Exception($"{ResourceEmbeddedSrv.Instance.GetResource("import.error")} {filePath} - {ex.Message}");
            }

            return data;
        }
        public void ExportTable(IEnumerable<object> data, string filePath, bool openFolderAfterExport)
        {
            // An empty path or an empty sequence writes nothing and returns quietly.
            if (string.IsNullOrEmpty(filePath) ||
                (data != null && data.Count() == 0))
                return;

            try
            {
                var extension = Path.GetExtension(filePath)?.ToLowerInvariant();
                if (extension == ".xlsx")
                {
                    // Column names come from the public instance properties of the first item's
                    // runtime type, indexed in the order GetProperties returns them.
                    var properties = data.First().GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

                    var dynamicColumns = properties.Select((p, index) =>
                    {
                        return new DynamicExcelColumn(p.Name)
                        {
                            Index = index,
                        };
                    }).ToArray();

                    var config = new OpenXmlConfiguration
                    {
                        FastMode = true,
                        EnableAutoWidth = true,
                        TableStyles = TableStyles.None,
                        DynamicColumns = dynamicColumns
                    };

                    MiniExcel.SaveAs(filePath, data, excelType: ExcelType.UNKNOWN, configuration: config, overwriteFile: true);
                }
                else if (extension == ".csv")
                {
                    // The CSV branch gets no column configuration, so MiniExcel lays out the
                    // columns from the items on its own.
                    MiniExcel.SaveAs(filePath, data, excelType: ExcelType.UNKNOWN, overwriteFile: true);
                }
                // An extension other than .xlsx or .csv writes no file, but this step still runs.
                if (openFolderAfterExport)
                {
                    var folderPath = Path.GetDirectoryName(filePath);
                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        // Explorer opens the folder; it does not select the written file.
                        Process.Start("explorer.exe", folderPath);
                    }
                }
            }
            catch (IOException)
            {
                // Özelleştirilmiş bir mesaj ile IO hatasını yakala
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("export.io"));
            }
            catch (Exception ex)
            {
                // Genel hata yakalama
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource("import.error") + " - " + ex.Message);
            }
        }
    }
}
