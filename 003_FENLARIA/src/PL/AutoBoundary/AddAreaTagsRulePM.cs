/*
 * Rule setting holding one observable flag, AddAreaTags, among the Revit data settings rules.
 */
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public class AddAreaTagsRulePM : RevitDataSettingsBaseRulePM
    {
        private bool addAreaTags;
        public bool AddAreaTags { get => addAreaTags; set { SetProperty(ref addAreaTags, value); OnPropertyChanged(nameof(AddAreaTags)); } }
    }
}
