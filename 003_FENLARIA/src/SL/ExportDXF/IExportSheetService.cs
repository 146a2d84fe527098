/*
 * Declares adding a sheet, with its title block and area scheme, to a DXF export. Afterwards it
 * exposes the sheet length and x and y offsets as read-only values.
 */
using Autodesk.Revit.DB;
using FENLARIA.DL.Models;
using FENLARIA.PL.Models;

namespace FENLARIA.SL.ExportDXF;

public interface IExportSheetService
{/// <summary>אורך הגיליון</summary>
    public double SheetLength { get; }
    /// <summary>ציר x</summary>
    public double OffsetX { get; }
    /// <summary>ציר y</summary>
    public double OffsetY { get; }

    
    
    /// <summary>
    /// The offsets and scale here line up with IExportPlanService.AddDxfPlan's parameters.
    /// </summary>
    Task AddDxfSheet(
        ViewSheet sheet, 
        Element titleBlock, 
        AreaScheme areaScheme, 
        double scale, 
        MuniDataDM muniData,
        MUNI_TYPE muniType,
        int number);
}
