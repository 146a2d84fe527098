/*
 * Declares adding one viewport's plan to a DXF export. The optional area list defaults to null,
 * and the nullable result lets the export report no bounding box.
 */
using Autodesk.Revit.DB;
using FENLARIA.DL.Models;
using FENLARIA.PL.Models;

namespace FENLARIA.SL.ExportDXF;

public interface IExportPlanService
{
    /// <summary>
    /// These four nullable transforms match, in type and order, the transform parameters of
    /// IExportAreaService.AddDxfArea.
    /// </summary>
    public Transform? AreaTransform { get; }
    public Transform? RotationOnSheetTransform { get; }
    public Transform? OrientationTransform { get; }
    public Transform? MainTransform { get; }
    
    Task<BoundingBoxXYZ?> AddDxfPlan(
        Viewport v,
        MUNI_TYPE muniType, 
        MuniDataDM localMuniData, 
        double scale, 
        double offsetX,
        double offsetY, 
        List<Area>? areas = null);
    
}
