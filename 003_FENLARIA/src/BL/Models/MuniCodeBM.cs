/*
 * Defines plain data holders for a municipal data file: its file name, version and list of codes,
 * each with a name and a color.
 */
using FENLARIA.BL.BuisinessServices;
using FENLARIA.BL.Models;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.SL;

namespace FENLARIA.BL.Models
{
  public class MuniCodeBM
  {
    public int Code { get; set; }
    public string Name { get; set; }
    public string Color { get; set; }
  }


  public class MuniDataBM
  {
    public string FileName { get; set; }
    public string Version { get; set; }
    public List<MuniCodeBM> Codes { get; set; }
  }
}
