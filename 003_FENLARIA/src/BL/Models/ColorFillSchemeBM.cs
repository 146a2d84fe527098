/*
 * Base model extended with a color stored as a plain string.
 */
using FENLARIA.PL.Models;
#nullable disable
namespace FENLARIA.BL.Models
{
    public class ColorFillSchemeBM : BaseBM
    {
        public string Color { get; set; }
    }


}
