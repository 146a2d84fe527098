/*
 * Writes one sheet's frame and its project data block into a DXF document held by the injected
 * builder. AddDxfSheet measures the title block on the sheet and records the sheet width and the
 * offsets that move its lower-left corner to the origin. It then draws the scaled frame as a
 * polyline and places the project block at a point taken from the frame curves. Depending on the
 * export settings, the project block is either inserted from a block file with attributes or
 * written as text. Its data comes from the area scheme's stored record, for Jerusalem exports
 * only.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FENLARIA.BL.Models;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Models;
using FENLARIA.RvtTopCmds;
using FENLARIA.Utils;
using WDxf;
using WDxf.Entities;
using WDxf.Tables;


namespace FENLARIA.SL.ExportDXF {
	public class ExportSheetService : IExportSheetService {
		/// <summary>
		/// Shared builder whose DXF file receives the frame polyline. Text and blocks are also
		/// created through it.
		/// </summary>
		private readonly DxfExportBuilder _dxfExportBuilder;
		private readonly IInternalDataRepository _internalDataRepository;
		private readonly IApplicationSettingsService _applicationSettingsService;


		/// <summary>
		/// Set by each AddDxfSheet call and overwritten by the next, so they describe only the most
		/// recently added sheet.
		/// </summary>
		public double SheetLength { get; private set; }
		public double OffsetX { get; private set; }
		public double OffsetY { get; private set; }

		public ExportSheetService( DxfExportBuilder DxfExportBuilder ) {
			_dxfExportBuilder = DxfExportBuilder;
			_internalDataRepository = HostApp.GetSrv<IInternalDataRepository>();
			_applicationSettingsService = HostApp.GetSrv<IApplicationSettingsService>();
		}

		public async Task AddDxfSheet( ViewSheet sheet, Element titleBlock, AreaScheme areaScheme, double scale,
								   MuniDataDM muniData, MUNI_TYPE muniType, int number ) {
			string layerNameProjectFrame = muniData.LayerNameProjectFrame;
			string projectBlockLayerName = muniData.LayerNameProjectBlock;

			// Only the block layer gets a fallback name; the frame layer name is used as stored.
			if ( string.IsNullOrEmpty( projectBlockLayerName ) ) {
				projectBlockLayerName = "ProjectBlock";
			}

			// Bounding box of the title block as seen in the sheet view, in Revit internal units.
			BoundingBoxXYZ boundingBoxXYZ = titleBlock.get_BoundingBox( sheet );

			// For a box from (-0.5, 0.2) to (2.0, 1.5), SheetLength is 2.5, OffsetX 0.5 and
			// OffsetY -0.2, which are the shifts that put the lower-left corner at the origin.
			SheetLength = Math.Abs( boundingBoxXYZ.Max.X - boundingBoxXYZ.Min.X );
			OffsetX = -boundingBoxXYZ.Min.X;
			OffsetY = -boundingBoxXYZ.Min.Y;

			XYZ originPoint = new XYZ( boundingBoxXYZ.Min.X, boundingBoxXYZ.Min.Y, boundingBoxXYZ.Min.Z );
			// The frame curves are built from the box scaled and shifted by the offsets. They are
			// then turned into 2D polyline vertices using a translation by the box minimum.
			CurveArray curvesArray = DxfGeometryUtils.GetScaledCurveArrayFromBoundingBox
				( boundingBoxXYZ, scale, OffsetX, OffsetY );
			Autodesk.Revit.DB.Transform trans = Autodesk.Revit.DB.Transform.CreateTranslation( originPoint );
			List<Polyline2DVertex> sheetFramePolylinePoints = RvtCurveUtils.ConvertToVertex( curvesArray, trans );
			Polyline2D framePolyline = _dxfExportBuilder.CreateLineDXF( sheetFramePolylinePoints, layerNameProjectFrame );
			_dxfExportBuilder.DxfFile.Entities.Add( framePolyline );


			//Ceate Project block
			Autodesk.Revit.DB.BoundingBoxXYZ boundingBoxProjectBlock = new BoundingBoxXYZ() {
				Min = curvesArray[0].GetEndPoint( 0 ),
				Max = curvesArray[2].GetEndPoint( 0 )
			};
			// The block extent spans the start points of the first and third frame curves. Only
			// its Max, translated by the box minimum, becomes the insertion point.
			WDxf.Vector3 insertionPointDXF =
				DxfPointTransform.TranslatePoint1( boundingBoxProjectBlock.Max, Autodesk.Revit.DB.Transform.CreateTranslation( originPoint ) );

			// Awaited, so the project block or text is in the DXF before AddDxfSheet completes.
			await AddProjectBlock( areaScheme, muniType, number, projectBlockLayerName, insertionPointDXF );
		}

		private async Task AddProjectBlock( AreaScheme areaScheme, MUNI_TYPE muniType, int number, string projectBlockLayerName, Vector3 insertionPointDXF ) {
			// The symbol offsets come from the schema model for this municipality type and are
			// passed to the builder together with the insertion point.
			AreaSchemaBM areaSchemaBM = CreateAreaSchemaBM( areaScheme, muniType );
			double symbolOffsetX = areaSchemaBM.GetSymbolOffsetX();
			double symbolOffsetY = areaSchemaBM.GetSymbolOffsetY();
			Insert insertEnt = null;

			Layer projectBlockLayer = new( projectBlockLayerName );
			// With blocks disabled, the project data is written as a text entity and no block file
			// is read.
			if ( !_applicationSettingsService.ApplicationSettings.ExportSettings.IsUseBlocks ) {
				string projectblocktext = areaSchemaBM.GetDataText( number );
				_dxfExportBuilder.AddDxfText( projectblocktext, projectBlockLayer, insertionPointDXF,
											  2, symbolOffsetX, symbolOffsetY );
				return;
			}
			// The block file path is resolved asynchronously. A null result from AddDxfBlock means
			// nothing was inserted, and the attributes are skipped.
			string blockfilepath = await areaSchemaBM.GetActualBlockPath();
			insertEnt = _dxfExportBuilder.AddDxfBlock( blockfilepath,
													  projectBlockLayer, insertionPointDXF, symbolOffsetX, symbolOffsetY );
			if ( insertEnt != null ) {
				// Attribute values built for this sheet number are copied onto the inserted block.
				Dictionary<string, string> blockAttributes = areaSchemaBM.GetDataDict( number );
				DXFBlockUtils.SetAttributesFromDict( insertEnt, blockAttributes );
			}
		}

		/// <summary>
		/// Only JERUSALEM exports read stored data, looked up by the area scheme's UniqueId; other
		/// types get a model with just MuniType set. A missing record leaves the project name empty
		/// and the numeric fields at zero.
		/// </summary>
		private AreaSchemaBM CreateAreaSchemaBM( AreaScheme areaScheme, MUNI_TYPE muniType ) {
			AreaSchemaBM areaSchemaBM = new AreaSchemaBM();
			areaSchemaBM.MuniType = muniType;
			if ( muniType == MUNI_TYPE.JERUSALEM ) {
				AreaSchemaDataDM areaSchemaDataDM = _internalDataRepository.GetData<AreaSchemaDataDM>( SD.NEW_SCHEMA_GUID,
						nameof( AreaSchemaDataDM ), areaScheme.UniqueId );
				areaSchemaBM.ProjectName = areaSchemaDataDM?.ProjectName ?? string.Empty;
				areaSchemaBM.BuildingHeght = areaSchemaDataDM?.BuildingHeght ?? 0;
				areaSchemaBM.CoordX = areaSchemaDataDM?.CoordX ?? 0;
				areaSchemaBM.CoordY = areaSchemaDataDM?.CoordY ?? 0;
				areaSchemaBM.LotArea = areaSchemaDataDM?.LotArea ?? 0;
				areaSchemaBM.Scale = areaSchemaDataDM?.Scale ?? 0;
			}
			return areaSchemaBM;
		}
	}
}
