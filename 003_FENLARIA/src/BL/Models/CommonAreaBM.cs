/*
 * Common area model that adds a user-entered area and an asset to the base area. It writes them
 * and both usage-type codes into the data dictionary. It looks up its block path through the
 * municipal data service by the common-area block name.
 */
#nullable disable
using System.Collections.Generic;
using System.Threading.Tasks;
using FENLARIA.DL.LocalStorageServices;

namespace FENLARIA.BL.Models
{
  public class CommonAreaBM : BaseAreaBM
  {
    private double areaByUser;
    private string asset;

    public double AreaByUser
    {
      get => areaByUser;
      set => areaByUser = value;
    }

    public string Asset
    {
      get => asset;
      set => asset = value;
    }

    public override Dictionary<string, string> GetDataDict()
    {
      Dictionary<string, string> dataDict = base.GetDataDict();
      // A usage-type code of zero is written as an empty string rather than "0". The same rule
      // applies to AreaByUser two lines below.
      dataDict[ShareParameterKeys.USAGE_TYPE_NEW] = this.UsageTypeNew?.Code != 0 ? this.UsageTypeNew?.Code.ToString() : string.Empty;
      dataDict[ShareParameterKeys.USAGE_TYPE_PREV] = this.UsageTypePrev?.Code != 0 ? this.UsageTypePrev?.Code.ToString() : string.Empty;
      dataDict[ShareParameterKeys.AREA_BY_USER] = (double) this.AreaByUser != 0.0 ? this.AreaByUser.ToString() : string.Empty;
      dataDict[ShareParameterKeys.ASSET] = this.Asset ?? string.Empty;
      return dataDict;
    }

    public override async Task<string> GetActualBlockPath()
    {
      return await HostApp.GetSrv<IMuniDataService>().GetActualMuniBlockPath(SD.COMMON_AREA_BLOCK_NAME);
    }
  }
}
