/*
 * Rule setting holding one observable flag, IncludeLinks, among the Revit data settings rules.
 */
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public class IncludeLinksRulePM : RevitDataSettingsBaseRulePM
    {
        private bool includeLinks;
        public bool IncludeLinks { get => includeLinks; set { SetProperty(ref includeLinks, value); OnPropertyChanged(nameof(IncludeLinks)); } }
    }
}
