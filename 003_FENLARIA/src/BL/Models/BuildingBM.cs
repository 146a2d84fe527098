/*
 * Adds a building number string to the common base model.
 */
namespace FENLARIA.BL.Models
{
    public class BuildingBM : BaseBM
    {
        public string Number { get; set; }
    }
}
