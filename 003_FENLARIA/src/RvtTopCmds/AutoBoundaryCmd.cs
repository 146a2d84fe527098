/*
 * Opens the automatic area boundary window, and is available only in area plan views. An exception
 * while opening it is shown in an error dialog and returns Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using FENLARIA.Properties;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.RvtTopCmds {
	[Transaction( TransactionMode.Manual ), Regeneration( RegenerationOption.Manual )]
	public class AutoBoundaryCmd : IExternalCommand, IExternalCommandAvailability {
		public Result Execute( ExternalCommandData commandData, ref string message, ElementSet elements ) {
			try {
				HostApp.GetSrv<IApplicationDialogsService>().ShowWindow<PL.Windows.AutoAreaBoundaryWindow>();
				return Result.Succeeded;
			} catch ( Exception ex ) {
				HostApp.GetSrv<IApplicationDialogsService>().Error( ex.Message );
				return Result.Failed;
			}
		}

		public bool IsCommandAvailable( UIApplication applicationData, CategorySet selectedCategories ) {
			// A missing document, or an active view that is not a plan, disables the command
			// before the view type is checked.
			if ( applicationData.ActiveUIDocument?.Document?.ActiveView is not ViewPlan viewPlan ) {
				return false;
			}
			if ( viewPlan.ViewType != ViewType.AreaPlan ) {
				return false;
			}

			return true;
		}
	}
}
