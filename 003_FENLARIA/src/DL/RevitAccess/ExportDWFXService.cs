/*
 * Exports a list of views, each to its own DWFx file, using options taken from the application's
 * export settings. The options are built first. One Revit external event then runs a transaction
 * in which every id that resolves to a view is exported to the settings' export folder under the
 * view's name. The success flag written inside the event decides afterwards whether the folder
 * path is returned or an error is thrown.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.DL.Models;
using static FENLARIA.Utils.ExceptionMsg;

namespace FENLARIA.DL.RevitAccess
{
    public class ExportDWFXService : IExportDWFXService
    {
        private readonly IRevitDataProvider _dataProvider;
        private readonly SL.IApplicationSettingsService _applicationSettingsService;

        public ExportDWFXService(IRevitDataProvider dataProvider, SL.IApplicationSettingsService applicationSettingsService)
        {
            _dataProvider = dataProvider;
            _applicationSettingsService = applicationSettingsService;
        }

        public async Task<string> Export(List<string> viewIds)
        {
            try
            {
                var isSucceeded = false;
                var setting = _applicationSettingsService.ApplicationSettings.ExportSettings;
                var folderPath = _applicationSettingsService.ApplicationSettings.ExportSettings.ExportPath;
                // Element properties, areas and textures come straight from the saved settings,
                // and the paper format is always left at the default.
                DWFXExportOptions exportOption = new DWFXExportOptions
                {
                    ExportObjectData = setting.ElementProperties,
                    ExportingAreas = setting.ExportAreas,
                    ExportTexture = setting.ExportTextures
                };

                exportOption.PaperFormat = ExportPaperFormat.Default;

                // PRESENTATION and any unlisted quality both map to DWFImageQuality.Default.
                switch (setting.ImageQuality)
                {
                    case PL.Models.IMAGE_QUALITY.PRESENTATION:
                        exportOption.ImageQuality = DWFImageQuality.Default;
                        break;
                    case PL.Models.IMAGE_QUALITY.LOW:
                        exportOption.ImageQuality = DWFImageQuality.Low;

                        break;
                    case PL.Models.IMAGE_QUALITY.MEDIUM:
                        exportOption.ImageQuality = DWFImageQuality.Medium;
                        break;
                    case PL.Models.IMAGE_QUALITY.HIGH:
                        exportOption.ImageQuality = DWFImageQuality.High;
                        break;
                    default:
                        exportOption.ImageQuality = DWFImageQuality.Default;
                        break;
                }

                // Document access and export have to happen inside the external event's API
                // context, and the method awaits the event before it reads isSucceeded.
                await _dataProvider.ExternalEventRunner.Run((UIApplication uiapp) =>
                {
                    using (Transaction transaction = new Transaction(_dataProvider.ActiveDocument))
                    {
                        transaction.Start(SL.ResourceEmbeddedSrv.Instance.GetResource("Export DWFx"));
                        foreach (var viewId in viewIds)
                        {
                            // A fresh ViewSet for each id makes each view a separate file rather
                            // than one combined export.
                            ViewSet viewSet = new ViewSet();
                            // The string goes to GetElement(string), which looks the element up by
                            // its unique id. Ids that do not resolve to a View are skipped.
                            var element = _dataProvider.ActiveDocument.GetElement(viewId);
                            var view = element as View;
                            if (view != null)
                            {
                                viewSet.Insert(view);
                                // Each export overwrites isSucceeded, so after the loop it
                                // reflects only the last view exported. If no view was exported,
                                // it stays false.
                                isSucceeded = _dataProvider.ActiveDocument.Export(folderPath, element.Name, viewSet, exportOption);

                            }
                        }


                        transaction.Commit();
                    }
                });

                // False here covers an empty list, ids that are not views, and a failed final
                // export; each of these throws the NoViewselected resource text.
                if (!isSucceeded)
                {
                    throw new Exception(SL.ResourceEmbeddedSrv.Instance.GetResource("NoViewselected"));
                }

                return folderPath;

            }
            catch (Exception ex)
            {
                // This catch also wraps the exception thrown just above, so every failure reaches
                // the caller with the export-error prefix and only the flattened message.
                var err = ex.GetMsg();
                throw new Exception(SL.ResourceEmbeddedSrv.Instance.GetResource("Export error: ") + err);
            }
        }

    }
}
