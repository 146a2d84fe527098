using System;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using FENLARIA.BL.Models;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.Mappers;
using FENLARIA.PL.Models;
using WDxf.Tables;
using Vector3 = WDxf.Vector3;
using Polyline2D = WDxf.Entities.Polyline2D;

namespace FENLARIA.SL.ExportDXF {
    /// <summary>
    /// Writes a Revit area into the DXF file of the DxfExportBuilder it is given, so its entities
    /// land in the same file as any other service built on that builder. The boundary goes out as a
    /// polyline on the frame layer, and the label goes out at the area's location point, either as
    /// a block with attributes or as plain text. The boundary and the label point both go through
    /// orientation (if set), rotation on sheet (if set) and the main transform, and then through
    /// areaTransform when converted to DXF. The label values come from stored data, and
    /// GetMuniAreaData reads them per MUNI_TYPE.
    /// </summary>
    public class ExportAreaService : IExportAreaService {
        private readonly DxfExportBuilder _dxfExportBuilder;
        private readonly IApplicationSettingsService _applicationSettingsService;

        public ExportAreaService(DxfExportBuilder DxfExportBuilder) {
            _dxfExportBuilder = DxfExportBuilder;
            // The settings service is resolved once from HostApp; IsUseBlocks is read again for
            // every area that is exported.
            _applicationSettingsService = HostApp.GetSrv<IApplicationSettingsService>();
        }

        public async Task AddDxfArea(MUNI_TYPE muniType, MuniDataDM muniData, Transform areaTransform, Transform rotationOnSheetTransform, Transform orientationTransform, Transform transform, Area area) {
            // Layer names are upper-cased, and the frame and label use the two layer names taken
            // from muniData.
            var areaLayerNameFrame = muniData.LayerNameAreaFrame.ToUpper();
            var areaLayerNameText = muniData.LayerNameAreaBlock.ToUpper();

            // CreateAreaFrameDXF adds the polyline to the builder's entity list itself, so the
            // frame is already in the file when this returns.
            var dxfAreaFrame = CreateAreaFrameDXF(areaLayerNameFrame, areaTransform, rotationOnSheetTransform, orientationTransform, transform, area);
            var insertionPointDXF = GetInsertionPointDXF(areaTransform, rotationOnSheetTransform, orientationTransform, transform, area);

            await AddDxfAreaName(area, muniType, insertionPointDXF, areaLayerNameText);
        }

        private static Vector3 GetInsertionPointDXF(Transform areaTransform, Transform rotationOnSheetTransform, Transform orientationTransform, Transform transform, Area area) {
            // The cast is null-forgiven, so an area whose Location is not a LocationPoint fails
            // here with a NullReferenceException.
            var curveFirstPoint = (area.Location as LocationPoint)!.Point;
            // The order of steps matches CreateAreaFrameDXF (orientation, then rotation, then main
            // transform), so the label point stays in the same frame as the boundary.
            if (orientationTransform != null) curveFirstPoint = curveFirstPoint.TransformPoint(orientationTransform);
            if (rotationOnSheetTransform != null) curveFirstPoint = curveFirstPoint.TransformPoint(rotationOnSheetTransform);
            curveFirstPoint = curveFirstPoint.TransformPoint(transform);
            var insertionPointDXF = DxfPointTransform.TranslatePoint1(curveFirstPoint, areaTransform, null);
            return insertionPointDXF;
        }

        private Polyline2D CreateAreaFrameDXF(string areaLayerName, Transform areaTransform, Transform rotationOnSheetTransform, Transform orientationTransform, Transform transform, Area area) {
            var curveArray = new CurveArray();
            // Only the first boundary loop is exported, so inner loops are left out. An area with
            // no boundary segments makes FirstOrDefault return null, and Select then throws.
            area.GetBoundarySegments(new SpatialElementBoundaryOptions())
                .FirstOrDefault()!
                .Select(x => x.GetCurve())
                .ToList()
                .ForEach(c => {
                    var transformedCurve = c;
                    if (orientationTransform != null)
                        transformedCurve = transformedCurve.CreateTransformed(orientationTransform);
                    if (rotationOnSheetTransform != null)
                        transformedCurve = transformedCurve.CreateTransformed(rotationOnSheetTransform);
                    // The main transform is applied always, while the other two are skipped when
                    // null.
                    transformedCurve = transformedCurve.CreateTransformed(transform);
                    curveArray.Append(transformedCurve);
                });

            // areaTransform is applied during the conversion to vertices, as the last step of the
            // same chain the insertion point goes through.
            var polyLineList = curveArray.ConvertToVertex(areaTransform);
            var result = _dxfExportBuilder.CreateLineDXF(polyLineList, areaLayerName);
            // The layer is set explicitly on the polyline after it is created, and then the
            // polyline is added to the shared file.
            result.Layer = new Layer(areaLayerName);
            _dxfExportBuilder.DxfFile.Entities.Add(result);
            return result;

        }

        private async Task AddDxfAreaName(Area area, MUNI_TYPE muniType, Vector3 insertionPointDXF, string areaLayerName) {
            var muniAreaData = GetMuniAreaData(muniType, area);
            // The application setting chooses between a block insert whose attributes are filled
            // from a dictionary and a single text entity.
            if (_applicationSettingsService.ApplicationSettings.ExportSettings.IsUseBlocks) {
                var blockPath = await muniAreaData.GetActualBlockPath();
                var txtBlockAreaName = _dxfExportBuilder.AddDxfBlock(blockPath, new Layer(areaLayerName), insertionPointDXF, 0, 0);
                var dipanData = muniAreaData.GetDataDict();
                // Only attributes whose tag equals a dictionary key get a value; other keys and
                // tags are left as they are.
                txtBlockAreaName.SetAttributesFromDict(dipanData);
            }
            else {
                var areaText = muniAreaData.GetDataText();
                _dxfExportBuilder.AddDxfText(areaText, new Layer(areaLayerName), insertionPointDXF, 2, 0, 0);
            }
        }



        /// <summary>
        /// Each branch reads the stored record for the area's UniqueId under NEW_SCHEMA_GUID, using
        /// the record type's name as the key. It then maps the area into the business model that
        /// matches muniType. When no record exists, the mapped usage types and reference fields
        /// become null and the numeric fields become 0. The "as" casts yield null if the mapper
        /// returns another type, and the next assignment then throws.
        /// </summary>
        private BaseAreaBM GetMuniAreaData(MUNI_TYPE muniType, Area area) {
            IInternalDataRepository dataRepository = HostApp.GetSrv<IInternalDataRepository>();
            BaseAreaBM muniAreaData;
            if (muniType == MUNI_TYPE.COMMON) {
                var areaDataDM = dataRepository.GetData<CommonAreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(CommonAreaDataDM), area!.UniqueId);

                var commonAreaBM = AreaMapper.ToBuisiness(area, muniType) as CommonAreaBM;
                commonAreaBM.UsageTypeNew = areaDataDM != null ? MuniMapper.ToBuisiness(areaDataDM!.UsageTypeNew) : null;
                commonAreaBM.UsageTypePrev = areaDataDM != null ? MuniMapper.ToBuisiness(areaDataDM!.UsageTypePrev) : null;
                commonAreaBM.AreaByUser = areaDataDM?.AreaByUser ?? 0;
                commonAreaBM.Asset = areaDataDM?.Asset;
                muniAreaData = commonAreaBM;

            }
            else if (muniType == MUNI_TYPE.COMMON_2) {
                var areaDataDM = dataRepository.GetData<Common2AreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(Common2AreaDataDM), area!.UniqueId);
                var common2AreaBM = AreaMapper.ToBuisiness(area, muniType) as Common2AreaBM;
                common2AreaBM.UsageTypeNew = areaDataDM != null ? MuniMapper.ToBuisiness(areaDataDM!.UsageTypeNew) : null;
                common2AreaBM.UsageTypePrev = areaDataDM != null ? MuniMapper.ToBuisiness(areaDataDM!.UsageTypePrev) : null;
                common2AreaBM.AreaByUser = areaDataDM?.AreaByUser ?? 0;
                common2AreaBM.Asset = areaDataDM?.Asset;
                muniAreaData = common2AreaBM;

            }
            else if (muniType == MUNI_TYPE.JERUSALEM) {
                // The Jerusalem branch fills the two heights and the apartment number instead of
                // Asset.
                var areaDataDM = dataRepository.GetData<JerusalemAreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(JerusalemAreaDataDM), area!.UniqueId);

                var jerusalemAreaBM = AreaMapper.ToBuisiness(area, muniType) as JerusalemAreaBM;
                jerusalemAreaBM.UsageTypeNew = areaDataDM != null ? MuniMapper.ToBuisiness(areaDataDM!.UsageTypeNew) : null;
                jerusalemAreaBM.UsageTypePrev = areaDataDM != null ? MuniMapper.ToBuisiness(areaDataDM!.UsageTypePrev) : null;
                jerusalemAreaBM.AreaByUser = areaDataDM?.AreaByUser ?? 0;
                jerusalemAreaBM.Height_1 = areaDataDM?.Height_1 ?? 0;
                jerusalemAreaBM.Height_2 = areaDataDM?.Height_2 ?? 0;
                jerusalemAreaBM.ApartmentNum = areaDataDM?.ApartmentNum;
                muniAreaData = jerusalemAreaBM;

            }
            else if (muniType == MUNI_TYPE.TEL_AVIV) {
                // The Tel Aviv branch fills the area id number, apartment, height and Heter
                // instead of AreaByUser and Asset.
                var areaDataDM = dataRepository.GetData<TelAvivAreaDataDM>(SD.NEW_SCHEMA_GUID, nameof(TelAvivAreaDataDM), area!.UniqueId);

                var telAvivAreaBM = AreaMapper.ToBuisiness(area, muniType) as TelAvivAreaBM;
                telAvivAreaBM!.UsageTypeNew = areaDataDM != null ? MuniMapper.ToBuisiness(areaDataDM!.UsageTypeNew) : null;
                telAvivAreaBM!.UsageTypePrev = areaDataDM != null ? MuniMapper.ToBuisiness(areaDataDM!.UsageTypePrev) : null;
                telAvivAreaBM!.AreaIdNum = areaDataDM?.AreaIdNum ?? 0;
                telAvivAreaBM.Apartment = areaDataDM?.Apartment;
                telAvivAreaBM.Height = areaDataDM?.Height ?? 0;
                telAvivAreaBM.Heter = areaDataDM?.Heter;
                muniAreaData = telAvivAreaBM;
            }
            else {
                // Any other MUNI_TYPE, BNEI_BRAQ included, ends the area export with a plain
                // Exception that has no message.
                throw new Exception();
            }

            return muniAreaData;

        }
    }
}
