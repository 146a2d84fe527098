/*
 * Starts Revit's built-in Area Plan command after a license check; unlike the other area commands,
 * its button is enabled in any view once a document is open.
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
public class RvtAreaPlanCmd : IExternalCommand, IExternalCommandAvailability
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            if (!Protect.HasLicense()) return Result.Failed;

            // The built-in command is looked up by its postable id and queued; Execute returns
            // before the user creates the plan.
            RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.AreaPlan);
            
            commandData.Application.PostCommand(commandId);
        }
        catch (Exception e)
        {
            LogSrv.Instance.Error("RvtAreaPlanCmd.Execute" + ExceptionMsg.GetMsg(e));
            return Result.Failed;
        }

        return Result.Succeeded;
    }

    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        try
        {
            if (applicationData == null) return false;
            
            // Only the presence of an active UI document is tested, so the view type does not
            // matter here.
            if (applicationData.ActiveUIDocument == null) return false;
            
            return applicationData?.ActiveUIDocument != null;

        }
        catch (Exception e)
        {
            LogSrv.Instance.Error("RvtAreaPlanCmd.IsCommandAvailable" + ExceptionMsg.GetMsg(e));
            return false;
        }
    }
}
