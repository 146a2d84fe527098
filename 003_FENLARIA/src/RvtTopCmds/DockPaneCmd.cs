/*
 * Toggles the main dockable panel after a license check. Without a license the command logs an
 * error and returns Cancelled. Any exception is logged rather than shown and returns Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using FENLARIA.Properties;
using FENLARIA.SL;
using FENLARIA.PL.Pages;
using FENLARIA.Utils;

namespace FENLARIA.RvtTopCmds {
	[Transaction( TransactionMode.Manual ), Regeneration( RegenerationOption.Manual )]
	public class DockPaneCmd : IExternalCommand, IExternalCommandAvailability {
		public Result Execute( ExternalCommandData commandData, ref string message, ElementSet elements ) {
			try {
				LogSrv.Instance.Info( "Revit DockPaneCmd START" );
				if ( !Protect.HasLicense() ) {
					LogSrv.Instance.Error( "Validation Message: " + "ERROR: canceled" );
					return Result.Cancelled;
				}
				// Show the Dock Pane
				DockablePaneService.Instance.ShowHide<MainPanel>();
			} catch ( Exception ex ) {
				LogSrv.Instance.Error( "Revit DockPaneCmd ERROR: " + ExceptionMsg.GetMsg( ex ) );
				return Result.Failed;
			}
			return Result.Succeeded;
		}

		/// <summary>
		/// Always enabled, whatever view or selection is active.
		/// </summary>
		public bool IsCommandAvailable( UIApplication applicationData, CategorySet selectedCategories ) {
			return true;
		}
	}
}
