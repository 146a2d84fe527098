/*
 * Rule setting holding one observable LocationLineOption value, ExternalLinePosition, among the
 * Revit data settings rules.
 */
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public class ExternalLinePositionRulePM : RevitDataSettingsBaseRulePM
    {
        private LocationLineOption externalLinePosition;
        public LocationLineOption ExternalLinePosition { get => externalLinePosition; set { SetProperty(ref externalLinePosition, value); OnPropertyChanged(nameof(ExternalLinePosition)); } }
    }
}
