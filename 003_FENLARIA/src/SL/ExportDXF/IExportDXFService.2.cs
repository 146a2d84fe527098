/*
 * Declares the DXF export entry points. Export works per sheet and yields a string asynchronously,
 * while ExportIndex builds a string synchronously from path lists.
 */
using FENLARIA.PL.Models;

namespace FENLARIA.SL.ExportDXF;

public interface IExportDXFService
{
    Task<string> Export(
        MUNI_TYPE muniType,
        ViewSheet sheet, 
        int number,
        string dwfxFilePath,
        double projectElevation,
        double elevationDelta);

    string ExportIndex(
        MUNI_TYPE muniType,
        List<string> paths,
        string projectName);
}
