/*
 * Rule setting holding one observable flag, IncludeInnerWalls, among the Revit data settings
 * rules.
 */
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public class IncludeInnerWallsRulePM : RevitDataSettingsBaseRulePM
    {
        private bool includeInnerWalls;
        public bool IncludeInnerWalls { get => includeInnerWalls; set { SetProperty(ref includeInnerWalls, value); OnPropertyChanged(nameof(IncludeInnerWalls)); } }
    }
}
