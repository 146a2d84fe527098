/*
 * Empty base that groups algorithm rules such as gap accuracy and minimal area.
 */
using FENLARIA.BL.AutoBoundary;

namespace FENLARIA.PL.AutoBoundary
{
    public class AlgorithmBaseRulePM : AutoAreaBoundaryBaseRulePM
    {
    }
}
