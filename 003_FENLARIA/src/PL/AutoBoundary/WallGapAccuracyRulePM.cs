/*
 * Algorithm rule holding a double GapAccuracy; the setter checks no range, so any value is
 * accepted.
 */
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public class WallGapAccuracyRulePM : AlgorithmBaseRulePM
    {
        private double gapAccuracy;
        public double GapAccuracy { get => gapAccuracy; set { SetProperty(ref gapAccuracy, value); OnPropertyChanged(nameof(GapAccuracy)); } }
    }
}
