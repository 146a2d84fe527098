/*
 * Opens the area settings window for the areas behind the current selection. The selected ids go
 * to GroupElementProcessor inside one transaction, which returns Revit areas and area tags plus a
 * handling option. Each area, or each tag's host area, is then matched by UniqueId to the active
 * project's area models. The matches become the new Revit selection and the window's argument.
 * IsCommandAvailable enables the button only in an area plan view whose selection holds nothing
 * but areas, area tags or groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.PL.Windows;
using FENLARIA.SL;
using FENLARIA.Utils;
using RvtElement = Autodesk.Revit.DB.Element;
using AreaRvtElement = Autodesk.Revit.DB.Area;

namespace FENLARIA.RvtTopCmds;

[Regeneration(RegenerationOption.Manual)]
[Transaction(TransactionMode.Manual)]
public class MultiAreaSetCmd : IExternalCommand, IExternalCommandAvailability
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            // A missing license ends the command as failed before the selection is read, with no
            // message set.
            if (!Protect.HasLicense()) return Result.Failed;

            var uiapp=commandData.Application;
            var doc = commandData.Application.ActiveUIDocument.Document;

            ICollection<ElementId> selectedIds = uiapp.ActiveUIDocument.Selection.GetElementIds();

            // Nothing selected means nothing to process, so the command reports Cancelled rather
            // than Failed.
            if (selectedIds.Count == 0) return Result.Cancelled;
            
            var dialogSrvc = HostApp.GetSrv<IApplicationDialogsService>();

            var groupProcessor= HostApp.GetSrv<GroupElementProcessor>();

            GroupProcessingResult? groupProcessingResult = null;

            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start("Группы -> области");
                // Any exception from extraction rolls the transaction back if it is still open and
                // is rethrown, reaching the outer catch that logs it and returns Failed.
                try
                {

                    groupProcessingResult = groupProcessor.ExtractAreasFromSelection(selectedIds);

                    transaction.Commit();
                }
                catch (Exception)
                {
                    if (transaction.HasStarted() && transaction.GetStatus() == TransactionStatus.Started)
                    {
                        transaction.RollBack();
                    }

                    throw;
                }
            }

            // Reached only if extraction returned null; the exception goes to the outer catch and
            // is logged.
            if (groupProcessingResult == null)
            {
                throw new InvalidOperationException("groupProcessingResult == null");
            }

            // Cancel is checked after the transaction has already committed, so changes made
            // during extraction stay in the document.
            if(groupProcessingResult.HandlingOption == GroupHandlingOption.Cancel)return Result.Failed;

            dialogSrvc.ShowGroupProcessingInfo(groupProcessingResult);

            var revitElements = new List<RvtElement>();

            revitElements.AddRange(groupProcessingResult.Areas);
            revitElements.AddRange(groupProcessingResult.AreaTags);
            
            var acthiveProjectAreaIds = InheritanceHelper.GetAllChildren<BaseAreaPM>(HostApp.GetSrv<IProjectService>().ActiveProject);

            var selectedAreaIds = new ObservableCollection<BaseAreaPM>();
            
            // Each project area is compared with every returned element. The Any check keeps an
            // area once, so selecting area A and its tag, which both match A, still adds A a
            // single time.
            foreach (var area in acthiveProjectAreaIds)
            {
                foreach (var r in revitElements)
                {
                    if (r is AreaRvtElement && area.Id == r.UniqueId)
                        if (!selectedAreaIds.Any(x => x.Id == area.Id))
                        {
                            selectedAreaIds.Add(area);
                        }

                    // A tag is mapped to its host area through the document, then matched by that
                    // area's UniqueId.
                    if (r is AreaTag areaTag && doc.GetElement(areaTag.Area.Id) is AreaRvtElement areaRvtElement)
                        if (area.Id == areaRvtElement.UniqueId)
                            if (!selectedAreaIds.Any(x => x.Id == area.Id))
                                selectedAreaIds.Add(area);
                }
            }
            
            // With no match, a warning is shown and the command still returns Succeeded.
            if (selectedAreaIds.Count == 0)
            {
                var warninMsg = ResourceEmbeddedSrv.Instance.GetResource("MultiAreaSetCmd_NoSelected_MsgBox");
                
                dialogSrvc.Warning(warninMsg);
            }
            else
            {
                // Each model Id is a UniqueId string, resolved back to its element to get the
                // ElementId that Revit's selection needs.
                uiapp.ActiveUIDocument.Selection
                    .SetElementIds(selectedAreaIds.Select(x => doc.GetElement(x.Id).Id).ToList());

                dialogSrvc.ShowWindow<AreaSettingsWindow>(null, null, new object[] { selectedAreaIds });

            }


        }
        catch (Exception e)
        {
            LogSrv.Instance.Error("MultiAreaSetCmd.Execute" + ExceptionMsg.GetMsg(e));
            return Result.Failed;
        }

        return Result.Succeeded;
    }

    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        try
        {
            if (applicationData == null) return false;
            if (applicationData.ActiveUIDocument == null) return false;

            var doc = applicationData.ActiveUIDocument.Document;

            if (doc.ActiveView is not ViewPlan viewPlan) return false;

            if (viewPlan.ViewType != ViewType.AreaPlan) return false;

            var selectedElementIds = applicationData.ActiveUIDocument.Selection.GetElementIds();
            if (selectedElementIds.Count == 0) return false;


            // Every selected element must be an area, an area tag or a group; an id that resolves
            // to null fails the check.
            return selectedElementIds
                .Select(x => doc.GetElement(x)).ToList()
                .All(x => x is AreaRvtElement or AreaTag or Group);
        }
        catch (Exception e)
        {
            LogSrv.Instance.Error("MultiAreaSetCmd.IsCommandAvailable" + ExceptionMsg.GetMsg(e));
            return false;
        }
    }
}
