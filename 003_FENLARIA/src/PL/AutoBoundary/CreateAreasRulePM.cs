/*
 * Rule setting holding one observable flag, CreateAreas, among the Revit data settings rules.
 */
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public class CreateAreasRulePM : RevitDataSettingsBaseRulePM
    {
        private bool createAreas;
        public bool CreateAreas { get => createAreas; set { SetProperty(ref createAreas, value); OnPropertyChanged(nameof(CreateAreas)); } }
    }
}
