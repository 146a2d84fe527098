using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Threading.Tasks;
using FENLARIA.PL.Models;

namespace FENLARIA.SL.ExportDXF
{
    /// <summary>
    /// Failures surface as a plain Exception led by localized resource text. ExportIndex overwrites
    /// any existing file at its target path.
    /// </summary>
    public interface IExportDXFService
    {
        /// <returns>Path to the exported dxf</returns>
        Task<string> Export(MUNI_TYPE muniType, ViewSheet sheet, int number, string dwfxFilePath, double projectElevation, double elevationDelta);
        
        /// <summary>
        /// Export an external reference file to one single dxf
        /// </summary>
        /// <param name="muniType">Selected municipality</param>
        /// <param name="paths">dxf paths</param>
        /// <param name="name">name of the resulted file</param>
        string ExportIndex(MUNI_TYPE muniType, List<string> paths, string name);
    }
}
