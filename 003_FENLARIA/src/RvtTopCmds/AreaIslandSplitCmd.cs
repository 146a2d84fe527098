/*
 * Collects the Areas a user wants to split and opens the split window with them. Areas come from
 * the current selection, either directly or through selected Area tags. When the selection holds
 * neither, they come from an interactive pick limited by the nested filter. When only one Area
 * results, the command searches the active view for a single other Area that shares one of its
 * boundary loops and adds it to the list. Errors end in an error dialog and a Failed result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using FENLARIA.Properties;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.RvtTopCmds {
	[Transaction( TransactionMode.Manual ), Regeneration( RegenerationOption.Manual )]
	public class AreaIslandSplitCmd : IExternalCommand, IExternalCommandAvailability {
		public Result Execute( ExternalCommandData commandData, ref string message, ElementSet elements ) {
			try {
				UIDocument uiDoc = commandData.Application.ActiveUIDocument;
				Document document = uiDoc.Document;
				List<ElementId> elementIdList = new List<ElementId>();
				// The preselection decides the path. If it holds any Area or AreaTag, no pick
				// prompt appears, and other selected kinds of element are ignored.
				List<Element> monitorElements = uiDoc.Selection.GetElementIds().Select( x => document.GetElement( x ) ).ToList();
				List<Area> areas = monitorElements.Where( x => x is Area ).Cast<Area>().ToList();
				List<AreaTag> tags = monitorElements.Where( x => x is AreaTag ).Cast<AreaTag>().ToList();
				if ( areas.Count == 0 && tags.Count == 0 ) {
					try {
						// The filter admits Areas and Area tags. The returned references are
						// turned into ids and resolved below.
						elementIdList = uiDoc.Selection.PickObjects( ObjectType.Element, new AreaSelectionFilter(),
							ResourceEmbeddedSrv.Instance.GetResource( "AreaIslandTask" ) + " Areas - ок у грен Areas ок" ).Select( x => x.ElementId ).ToList();
					} catch ( Exception ex ) {
						// Cancelling the pick raises an exception. Any exception here is treated
						// as a cancel: it is logged and ends the command as Succeeded without
						// opening the window.
						LogSrv.Instance.Info( "User cancelled" + ex.Message );
						return Result.Succeeded;
					}
					foreach ( Element pickedElement in elementIdList.Select( x => document.GetElement( x ) ).ToList() ) {
						Element element = pickedElement;
						// Duplicates are rejected by UniqueId, so picking an Area and its tag
						// yields that Area once.
						if ( element is Area area1 && !areas.Any( x => x.UniqueId == area1.UniqueId ) ) {
							areas.Add( area1 );
						}
						if ( element is AreaTag areaTag ) {
							// A tag is mapped to the Area it labels, and it is skipped if that
							// does not resolve to an Area.
							Area taggedArea = document.GetElement( areaTag.Area.Id ) as Area;
							if ( taggedArea is not null && !areas.Any( x => x.UniqueId == taggedArea.UniqueId ) ) {
								areas.Add( taggedArea );
							}
						}
					}

				} else {
					// Preselected Areas are already in the list, so this only adds Areas reached
					// through preselected tags, using the same UniqueId check.
					foreach ( AreaTag areaTag in tags ) {
						Area taggedArea = document.GetElement( areaTag.Area.Id ) as Area;
						if ( taggedArea is not null && !areas.Any( x => x.UniqueId == taggedArea.UniqueId ) ) {
							areas.Add( taggedArea );
						}
					}
				}
				// A lone Area is paired with the Area whose boundary it shares.
				if ( areas.Count == 1 ) {
					Area areaToCheck = areas.First();
					Document doc = uiDoc.Document;
					// Candidates are only the Areas in the active view, excluding the selected
					// one.
					FilteredElementCollector collector = new FilteredElementCollector( doc, doc.ActiveView.Id );
					ICollection<Element> areaCollector = collector.OfCategory( BuiltInCategory.OST_Areas ).WhereElementIsNotElementType().Where( x => x.Id != areaToCheck.Id ).ToList();

					List<Area> otherAreas = areaCollector.Cast<Area>().ToList();
					List<Area> potentialParentAreas = new List<Area>();

					// Finish boundaries are used for both the selected Area and every candidate,
					// so loops are compared on the same basis.
					var options = new SpatialElementBoundaryOptions {
						SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
					};
					var selfBoundaries = areaToCheck.GetBoundarySegments( options );
					foreach ( var selfBoundary in selfBoundaries ) {
						foreach ( var parentArea in otherAreas ) {
							var parentBoundaries = parentArea.GetBoundarySegments( options );
							foreach ( var parentBoundary in parentBoundaries ) {
								// A candidate matches when one of its loops has the same segment
								// count and the same sorted list of element id strings as a loop
								// of the selected Area. Order does not matter, so ids 30, 10, 20
								// match 10, 20, 30. Segments without an element id compare as
								// empty strings.
								if ( selfBoundary.Count == parentBoundary.Count &&
									selfBoundary.Select( x => x.ElementId?.ToString() ?? string.Empty ).OrderBy( x => x )
											.SequenceEqual( parentBoundary.Select( x => x.ElementId?.ToString() ?? string.Empty ).OrderBy( x => x ) ) ) {

									potentialParentAreas.Add( parentArea );
								}
							}
						}
					}
					// Exactly one match is required. None or several throws, and the outer catch
					// turns that into an error dialog and a Failed result.
					if ( potentialParentAreas.Count == 1 ) {
						areas.AddRange( potentialParentAreas );
					} else {
						throw new Exception( "Could not found 1 larger Area containing this Area" );
					}
				}
				// The Area list is passed to the split window as its single argument.
				HostApp.GetSrv<IApplicationDialogsService>().ShowWindow<PL.Windows.AreaIslandSplitWindow>( null, null, new object[] { areas } );

				return Result.Succeeded;
			} catch ( Exception ex ) {
				HostApp.GetSrv<IApplicationDialogsService>().Error( ex.Message );
				return Result.Failed;
			}
		}

		/// <summary>
		/// Enabled only while the active view is an area plan.
		/// </summary>
		public bool IsCommandAvailable( UIApplication app, CategorySet selectedCategories ) {
			return app.ActiveUIDocument?.Document?.ActiveView is ViewPlan {
				ViewType: ViewType.AreaPlan
			};
		}
		/// <summary>
		/// Picking filter for the prompt. It accepts Area and AreaTag elements and refuses every
		/// reference, so only whole elements can be picked.
		/// </summary>
		public class AreaSelectionFilter : ISelectionFilter {
			public bool AllowElement( Element elem ) {
				try {
					if ( elem is Area or AreaTag ) {
						return true;
					} else {
						return false;
					}
				} catch ( Exception ex ) {
					// An exception while testing an element is logged, and that element is
					// refused.
					LogSrv.Instance.Error( "Error in AreaSelectionFilter:\n" + ExceptionMsg.GetMsg( ex ) );
					return false;
				}
			}
			public bool AllowReference( Reference reference, XYZ position ) {
				return false;
			}
		}
	}
}
