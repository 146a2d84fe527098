/*
 * Starts Revit's built-in Area Tag command after a license check, with the button enabled only in
 * a plan view of the area plan type.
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
public class RvtAreaTagCmd : IExternalCommand, IExternalCommandAvailability
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            if (!Protect.HasLicense()) return Result.Failed;

            RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.AreaTag);
            
            // The tag command is queued to run after Execute returns, so Succeeded says nothing
            // about whether a tag was placed.
            commandData.Application.PostCommand(commandId);
        }
        catch (Exception e)
        {
            LogSrv.Instance.Error("RvtAreaTagCmd.Execute" + ExceptionMsg.GetMsg(e));
            return Result.Failed;
        }
      
        return Result.Succeeded;
    }

    /// <summary>
    /// Button is shown if current view is AreaPlan
    /// </summary>
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
       
        try
        {
            if (applicationData?.ActiveUIDocument == null) return false;
            // The view must be a ViewPlan before its type is compared, so sections, sheets and 3D
            // views are rejected here.
            if (applicationData.ActiveUIDocument.Document.ActiveView is not ViewPlan viewPlan) return false;
            if (viewPlan.ViewType != ViewType.AreaPlan) return false;
            return applicationData?.ActiveUIDocument != null;
        }
        catch (Exception e)
        {
            // Errors while probing the view are logged and the button is disabled instead of the
            // exception reaching Revit.
            LogSrv.Instance.Error("RvtAreaTagCmd.IsCommandAvailable" + ExceptionMsg.GetMsg(e));
            return false;
        }
    }
}
