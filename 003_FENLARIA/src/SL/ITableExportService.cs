/*
 * Declares table import as nested lists of objects, and export of object sequences to a file path.
 */
namespace FENLARIA.SL;

#region Export Data

public interface ITableExportService
{
    //List Table
    List<List<object>> ImportTable(string filePath);

    void ExportTable(
        IEnumerable<object> data, 
        string filePath,
        bool openFolderAfterExport);
    
}
#endregion
