/*
 * Starts Revit's built-in Area Boundary command after a license check; the button is enabled only
 * while the active view is an area plan.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.RvtTopCmds;

[Regeneration(RegenerationOption.Manual)]
[Transaction(TransactionMode.Manual)]
public class RvtAreaBoundaryCmd : IExternalCommand, IExternalCommandAvailability
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            // Without a license the command fails before anything is posted.
            if (!Protect.HasLicense()) return Result.Failed;
            
            RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.AreaBoundary);
        
            // The posted command runs once control returns to Revit, so the user draws the
            // boundary after Execute has already returned Succeeded.
            commandData.Application.PostCommand(commandId);
        }
        catch (Exception e)
        {
            LogSrv.Instance.Error("RvtAreaBoundaryCmd.Execute" + ExceptionMsg.GetMsg(e));
            return Result.Failed;
        }
        
        return Result.Succeeded;
    }

    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        try
        {
            if (applicationData == null) return false;

            var uidoc = applicationData.ActiveUIDocument;

            if (uidoc == null) return false;

            var view = uidoc.ActiveView;
            
            if (view == null) return false;

            // Any other view type, including ordinary floor plans, leaves the button disabled.
            return view.ViewType == ViewType.AreaPlan;
        }
        catch (Exception e)
        {
            LogSrv.Instance.Error("RvtAreaBoundaryCmd.IsCommandAvailable" + ExceptionMsg.GetMsg(e));
            return false;
        }
    }
}
