/*
 * Declares a check of whether the view crops placed on one sheet overlap, passing back each
 * overlapping pair of view ids within a tolerance given in feet.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

using FENLARIA.DL.RevitAccess;

namespace FENLARIA.Application.Services
{
    public interface IViewCropOnSheetOverlapService
    {
        bool HasOverlappingCropsOnSheet(
            string sheetId,
            out List<(ElementId viewId1, ElementId viewId2)> overlaps,
            double toleranceFeet = 1e-6);
    }
}
