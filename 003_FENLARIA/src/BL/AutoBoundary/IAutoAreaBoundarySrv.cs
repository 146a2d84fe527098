/*
 * Declares one entry point that turns wall base lines and a list of rules into an automatic area
 * boundary result.
 */
using System.Collections.Generic;
using FENLARIA.SL;

using Autodesk.Revit.DB;

namespace FENLARIA.BL.AutoBoundary
{
    public interface IAutoAreaBoundarySrv
    {
        AutoAreaBoundaryResult Execute(List<BaseLine> wallLines, List<AutoAreaBoundaryBaseRule> rules);

    }
}
