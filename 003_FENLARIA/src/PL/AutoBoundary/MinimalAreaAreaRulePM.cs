/*
 * Algorithm rule holding a double MinimalArea; the setter checks no range, so any value is
 * accepted.
 */
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public class MinimalAreaAreaRulePM : AlgorithmBaseRulePM
    {
        private double minimalArea;
        public double MinimalArea { get => minimalArea; set { SetProperty(ref minimalArea, value); OnPropertyChanged(nameof(MinimalArea)); } }
    }
}
