/*
 * Builds an IExportSheetService bound to a given DxfExportBuilder.
 */
namespace FENLARIA.SL.ExportDXF;

public interface IExportSheetServiceFactory
{
    IExportSheetService Create(DxfExportBuilder DxfExportBuilder);
}
