/*
 * Empty base grouping the Revit data settings rules, such as IncludeLinks.
 */
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public class RevitDataSettingsBaseRulePM : AutoAreaBoundaryBaseRulePM
    {

    }
}
