/*
 * Rule setting holding one observable flag, OnlyVisible, among the Revit data settings rules.
 */
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public class WallToIncludeByVisibilityRulePM : RevitDataSettingsBaseRulePM
    {
        private bool onlyVisible;
        public bool OnlyVisible { get => onlyVisible; set { SetProperty(ref onlyVisible, value); OnPropertyChanged(nameof(OnlyVisible)); } }
    }
}
