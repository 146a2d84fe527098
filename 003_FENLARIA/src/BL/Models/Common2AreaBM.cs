/*
 * Adds nothing to CommonAreaBM and inherits its data keys and block path.
 */
#nullable disable
using FENLARIA.DL.LocalStorageServices;

namespace FENLARIA.BL.Models
{
  public class Common2AreaBM : CommonAreaBM
  {
  }
}
