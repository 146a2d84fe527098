/*
 * Adds nothing; behaves exactly as the common area plan model.
 */
namespace FENLARIA.PL.Models;

public class Common2AreaPlanPM : CommonAreaPlanPM {
}
