/*
 * Draws one area-plan viewport into a shared DXF drawing. AddDxfPlan works out the viewport's
 * frame rectangle in sheet units and writes it as a polyline on the frame layer; for Tel Aviv it
 * writes the outer outline of the view's model lines and arcs instead. It then places the plan's
 * number as a block or as text. GetScaledCurveBoundCorrected and CalculateCenter turn the view's
 * crop box into a sheet rectangle around the viewport centre, and FindNumberBlock finds the
 * matching area-plan record. AddDxfPlan also stores four transforms in public properties, so they
 * hold the values from the last plan exported.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using FENLARIA.DL.RevitAccess;
using WDxf;
using WDxf.Sections;
using WDxf.Tables;
using WDxf.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System;
using System.Security.Cryptography;
using System.Data;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.Models;
using FENLARIA.SL;
using FENLARIA.BL;
using CommunityToolkit.Mvvm.Messaging;
using FENLARIA.BL.Models;
using FENLARIA.PL.Models;
using System.Xml.Linq;

namespace FENLARIA.SL.ExportDXF
{
    public class ExportPlanService : IExportPlanService
    {
        /// <summary>
        /// Every entity this service creates is added to this builder's DxfFile.
        /// </summary>
        private readonly DxfExportBuilder _builder;
        private readonly IApplicationSettingsService _appSettingsService;
        private readonly IRevitDataProvider _revitDataProvider;
        private readonly IRevitElementRepository _revitElementRepository;
        /// <summary>
        /// Fixed at construction and passed to the number's text and attribute data.
        /// </summary>
        private readonly double _ElevationDelta;

        private double ElevationDelta => _ElevationDelta;

		/// <summary>
		/// Overwritten on each AddDxfPlan call, so they stay null until the first call.
		/// </summary>
		public Transform AreaTransform { get; set; }
		public Transform MainTransform { get; set; }
		public Transform OrientationTransform { get; set; }
		public Transform RotationOnSheetTransform { get; set; }

		public ExportPlanService(DxfExportBuilder DxfExportBuilder, double elevationDelta)
        {
            _builder = DxfExportBuilder;
            _appSettingsService = HostApp.GetSrv<IApplicationSettingsService>();
            _revitDataProvider = HostApp.GetSrv<IRevitDataProvider>();
            _revitElementRepository = HostApp.GetSrv<IRevitElementRepository>();
            _ElevationDelta = elevationDelta;
        }

		/// <summary>
		/// Returns the frame rectangle in sheet units, which is the same box the number is anchored
		/// to.
		/// </summary>
		public async Task<BoundingBoxXYZ> AddDxfPlan(Viewport viewport, MUNI_TYPE muniType, MuniDataDM muniData, double scale, double offsetX, double offsetY, List<Area> areas = null)
        {
            string layerNameFrame = muniData.LayerNameFloorFrame.ToUpper();
            string layerNameBlock = muniData.LayerNameFloorBlock.ToUpper();
            View view = _revitDataProvider.ActiveDocument.GetElement(viewport.ViewId) as View;
            double offsetYFix = 0;

			// Only Jerusalem plans get a crop-box correction; for all others offsetYFix stays 0,
			// which leaves the centre and the box unchanged.
			if (muniType == MUNI_TYPE.JERUSALEM)
			{
				bool isValid = _revitElementRepository.IsAreaPlanCropBoxValid(view.UniqueId, out offsetYFix);
			}

			var viewportCenter = view.CropBox.GetBoundingBoxCenter();
			// Half the correction, scaled to model units by the view scale, shifts the centre in X
			// to match the box being widened on its Max.X side below.
			viewportCenter = new XYZ(viewportCenter.X + offsetYFix * view.Scale * 0.5, viewportCenter.Y, viewportCenter.Z);
            var box = GetScaledCurveBoundCorrected(viewport, view, muniType);
            box = new BoundingBoxXYZ()
            {
				Min = new XYZ(box.Min.X, box.Min.Y, box.Min.Z),
				Max = new XYZ(box.Max.X+offsetYFix, box.Max.Y, box.Max.Z)
			};

			// The frame's minimum corner becomes the translation origin for the vertices and for
			// the number's insertion point.
			var newCenter = new XYZ(
                box.Min.X,
                box.Min.Y,
                box.Min.Z);
            
			var curveArray = DxfGeometryUtils.GetScaledCurveArrayFromBoundingBox(box, scale, offsetX, offsetY);
            
            var transform = Transform.CreateTranslation(newCenter);
            var vertexList = curveArray.ConvertToVertex(transform);

            // The corners are read from the start points of the first and third curves of the
            // rectangle.
            BoundingBoxXYZ newBoundingBox = new BoundingBoxXYZ()
            {
                Min = curveArray[0].GetEndPoint(0),
                Max = curveArray[2].GetEndPoint(0),
            };


            AreaTransform = Transform.CreateTranslation(newCenter);
            // This is computed before any Tel Aviv curve is transformed, because each of those
            // curves ends with MainTransform.
            MainTransform = ExportTransformUtils.CalculateMainTransform(newBoundingBox, viewportCenter);

            OrientationTransform = view.get_BoundingBox(view).Transform.Inverse;
            RotationOnSheetTransform = ExportTransformUtils.CalculateRotationTransform(viewport, viewportCenter);

            if (muniType != MUNI_TYPE.TEL_AVIV)
            {
                var lwPolyline0 = _builder.CreateLineDXF(vertexList, layerNameFrame);
				_builder.DxfFile.Entities.Add(lwPolyline0);
			}
            else
            {
                var curves = new List<Curve>();
                // Collects line-category elements visible in this view; only ModelLine and
                // ModelArc instances are used below.
                var lines = new FilteredElementCollector(view.Document, view.Id)
                    .OfCategory(BuiltInCategory.OST_Lines)
                    .WhereElementIsNotElementType()
                    .ToList();
                foreach (var el in lines)
                {
                    if (el is ModelLine ml)
                    {
                        var curve = (ml.Location as LocationCurve).Curve;
                        // Each curve goes from view orientation, through the viewport's rotation
                        // on the sheet, into frame space; either of the first two steps is skipped
                        // when its transform is null.
                        if(OrientationTransform != null) curve = curve.CreateTransformed(OrientationTransform);
                        if(RotationOnSheetTransform != null) curve = curve.CreateTransformed(RotationOnSheetTransform);

						curve = curve.CreateTransformed(MainTransform);
                        
                        curves.Add(curve);
                    }
                    if (el is ModelArc ma)
                    {
                        var curve = (ma.Location as LocationCurve).Curve;
						if (OrientationTransform != null) curve = curve.CreateTransformed(OrientationTransform);
						if (RotationOnSheetTransform != null) curve = curve.CreateTransformed(RotationOnSheetTransform);
						curve = curve.CreateTransformed(MainTransform);
                        curves.Add(curve);
                    }
                }

                try
                {
                    // If building the outer outline throws, the error is logged and the plain
                    // rectangle is drawn instead, so a frame polyline is written in either case.
                    var outerBoundaryCurves = new ExternalLinesService().GetExternalCurve(curves);
                    var outerVertexList = outerBoundaryCurves.ConvertToVertex(transform);
					var lwPolyline = _builder.CreateLineDXF(outerVertexList, layerNameFrame);
					_builder.DxfFile.Entities.Add(lwPolyline);
				}
				catch (Exception ex)
                {
					LogSrv.Instance.Error("Ошибка при создании внешней линии для участка: " + ex.Message);
					var lwPolyline0 = _builder.CreateLineDXF(vertexList, layerNameFrame);
					_builder.DxfFile.Entities.Add(lwPolyline0);
				}
			}

            // The number is anchored at the frame's Max corner, moved by the same translation as
            // the frame vertices.
            var insertionPointDXF = DxfPointTransform.TranslatePoint1(newBoundingBox.Max, Transform.CreateTranslation(newCenter));

            // Awaited so that the number is in the DXF before the box is returned.
            await AddDxfNumber(view, muniType, insertionPointDXF, layerNameBlock);

            return newBoundingBox;
        }


        //***НОВЫЙ МЕТОД МАСШТАБИРОВАНИЯ
		private BoundingBoxXYZ GetScaledCurveBoundCorrected(Viewport viewport, View view, MUNI_TYPE muniType)
		{
			BoundingBoxXYZ cropBox = view.CropBox;
			
			// The outline midpoint times the scale gives the view centre in crop-box (model)
			// units.
			XYZ newCenter = CalculateCenter(view.Outline, view.Scale);

			// Distances from the centre to each crop edge are divided by the scale to get sheet
			// units. For example, with a crop box of (-10,-5) to (30,15), a centre of (10,5) and a
			// scale of 100, the values are left 0.2, bottom 0.1, right 0.2 and top 0.1.
			double maxX_3 = (newCenter.X - cropBox.Min.X) / view.Scale;
			double minX_3 = (newCenter.Y - cropBox.Min.Y)/ view.Scale;
			double maxY_3 = (cropBox.Max.X - newCenter.X) / view.Scale;
			double minY_3 = (cropBox.Max.Y - newCenter.Y)/ view.Scale;

			XYZ maxPoint = new XYZ(maxY_3, minY_3, 0);
			XYZ minPoint = new XYZ(maxX_3, minX_3, 0);

			var viewportOutline = viewport.GetBoxOutline();
			var viewportOutlineRect = new BoundingBoxXYZ {Min = viewportOutline.MinimumPoint, Max = viewportOutline.MaximumPoint};
            var viewportCenter = viewportOutlineRect.GetBoundingBoxCenter();
			

			BoundingBoxXYZ bb = new BoundingBoxXYZ();
            
			// The rectangle is placed around the viewport outline centre on the sheet. With a
			// centre of (1,1) and the values above, the box runs from (0.8,0.9) to (1.2,1.1).
			bb.Min = viewportCenter - minPoint;
			bb.Max = viewportCenter + maxPoint;

			return bb;
		}
		/// <summary>
		/// Returns the UV outline midpoint multiplied by the scale, with Z set to 0.
		/// </summary>
		private Autodesk.Revit.DB.XYZ CalculateCenter(BoundingBoxUV boundingBox, int scale)
		{
			// Масштаб объекта
			double scaleFactor = scale;

			// Центр рамки в координатах UV
			double centerU = scaleFactor * ((boundingBox.Min.U + boundingBox.Max.U) / 2);
			double centerV = scaleFactor * ((boundingBox.Min.V + boundingBox.Max.V) / 2);
			double centerW = 0; // Поскольку рамка в UV координатах, Z всегда 0

			return new XYZ(centerU, centerV, centerW);
        }

        private async Task<BaseAreaPlanBM> FindNumberBlock(View view, MUNI_TYPE muniType)
		{
			var planBlocks = HostApp.GetSrv<IDataService>();
            var internalDataRepo = HostApp.GetSrv<IInternalDataRepository>();
			var areaPlan = view as ViewPlan;
			AreaSchemaDataDM areaSchemaData = null;
			// The area scheme's stored schema data is loaded first because GetAreaPlans takes it
			// as an input.
			areaSchemaData = internalDataRepo.GetData<AreaSchemaDataDM>(SD.NEW_SCHEMA_GUID, "AreaSchemaDataDM",
				areaPlan.AreaScheme.UniqueId);
			var allAreaPlans = await planBlocks.GetAreaPlans(areaPlan.AreaScheme.UniqueId, muniType, areaSchemaData, false);
			// Returns null when no plan matches this view's UniqueId, and AddDxfNumber then adds
			// nothing.
			var currentAreaPlan = allAreaPlans.FirstOrDefault(x => x.Id == areaPlan.UniqueId);
            return currentAreaPlan;
		}
		private async Task AddDxfNumber(View view, MUNI_TYPE muniType, Vector3 insertionPointDXF, string layerName)
        {
            Insert DxfSymbol = null;
            BaseAreaPlanBM symbol = await FindNumberBlock(view, muniType);
            if (symbol == null) return;

            var offsetX = symbol.GetSymbolOffsetX();
            var offsetY = symbol.GetSymbolOffsetY();

            Layer layerNeWNum = new Layer(layerName);
            // The export setting chooses between a block insert loaded from a file path and a
            // plain text entity.
            if (_appSettingsService.ApplicationSettings.ExportSettings.IsUseBlocks)
            {
				var dataValue = await symbol.GetActualBlockPath();
				DxfSymbol = _builder.AddDxfBlock(dataValue, layerNeWNum, insertionPointDXF, offsetX, offsetY);
			}
            else
			{
                // Both the text and the attribute data are built with the same ElevationDelta.
                var dataValue = await symbol.GetDataText(ElevationDelta);
                _builder.AddDxfText(dataValue, layerNeWNum, insertionPointDXF, 2, offsetX, offsetY);
            }
           
            // DxfSymbol is assigned only in the block branch, so attributes are filled only for
            // inserted blocks, and only when AddDxfBlock returned one.
            if(DxfSymbol != null)
            {
				var data = await symbol.GetDataDict(ElevationDelta);
                DXFBlockUtils.SetAttributesFromDict(DxfSymbol, data);
			}
				
        }
    }
}
