/*
 * Builds an IExportAreaService bound to a given DxfExportBuilder.
 */
namespace FENLARIA.SL.ExportDXF;

public interface IExportAreaServiceFactory
{
    IExportAreaService Create(DxfExportBuilder DxfExportBuilder);
}
