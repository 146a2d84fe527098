/*
 * Launches Revit's built-in Area command after a license check, and enables its button only when
 * the active view is an area plan.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.SL;
using FENLARIA.Utils;

namespace FENLARIA.RvtTopCmds;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class RvtAreaAddCmd : IExternalCommand, IExternalCommandAvailability
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            if (!Protect.HasLicense()) return Result.Failed;

            RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.Area);

            // PostCommand only queues the built-in command to run after this one returns, so
            // Succeeded means it was queued, not that an area was placed.
            commandData.Application.PostCommand(commandId);
        }
        catch (Exception e)
        {
            LogSrv.Instance.Error("RvtAreaAddCmd.Execute" + ExceptionMsg.GetMsg(e));
            return Result.Failed;
        }

        return Result.Succeeded;
    }

    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        try
        {
            // Each missing level, from application to active document to active view, disables the
            // button instead of throwing.
            if (applicationData == null) return false;

            var uidoc = applicationData.ActiveUIDocument;
            
            if (uidoc == null) return false;

            var view = uidoc.ActiveView;

            if (view == null) return false;

            return view.ViewType == ViewType.AreaPlan;
        }
        catch (Exception e)
        {
            LogSrv.Instance.Error("RvtAreaAddCmd.IsCommandAvailable" + ExceptionMsg.GetMsg(e));
            return false;
        }
    }
}
