/*
 * Declares adding one Revit Area to a DXF export, given a municipality type, its data and four
 * separate transforms.
 */
using Autodesk.Revit.DB;
using FENLARIA.PL.Models;

namespace FENLARIA.SL.ExportDXF;

public interface IExportAreaService
{
    Task AddDxfArea(
        MUNI_TYPE muniType,
        DL.Models.MuniDataDM localMuniData,
        Transform areaTransform,
        Transform rotationTransform,
        Transform orientationTransform,
        Transform mainTransform,
        Area a);
}
