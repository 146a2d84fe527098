/*
 * Builds an IExportPlanService from a DxfExportBuilder and an elevation delta.
 */
namespace FENLARIA.SL.ExportDXF;

public interface IExportPlanServiceFactory
{
    IExportPlanService Create(DxfExportBuilder DxfExportBuilder, double elevationDelta);
}
