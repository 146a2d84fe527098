/*
 * Area model with a user-entered area, two heights and an apartment number. It adds a height check
 * to the base validation and writes its fields into the data dictionary on top of the number. It
 * resolves its block path by the Jerusalem block name through the municipal data service.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FENLARIA.BL.Validators;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.Exceptions;
using FENLARIA.SL;

namespace FENLARIA.BL.Models
{
  public class JerusalemAreaBM : BaseAreaBM
  {
    private double areaByUser;
    private double height1;
    private double height2;
    private string apartmentNum;

    public double AreaByUser
    {
      get => areaByUser;
      set => areaByUser = value;
    }

    public double Height_1
    {
      get => height1;
      set => height1 = value;
    }

    public double Height_2
    {
      get => height2;
      set => height2 = value;
    }

    public string ApartmentNum
    {
      get => apartmentNum;
      set => apartmentNum = value;
    }

    public override List<System.Exception> Valid(BaseValidationData validationData = null)
    {
      // The option is read outside any try block, so a configuration lacking DATA_VALIDATION makes
      // First throw out of Valid, even when validations are disabled. base.Valid gets no
      // validation data, so the duplicated-view check there never runs for this model.
      bool isChecked = ((IEnumerable<ValidationOption>) ApplicationSettings.BehavioursSettings.ValidationConfiguration).First<ValidationOption>((Func<ValidationOption, bool>) (x => x.Option == VALIDATION_OPTION.DATA_VALIDATION)).IsChecked;
      List<System.Exception> exceptionList = base.Valid();
      if (!ApplicationSettings.BehavioursSettings.IsEnableAllValidations)
        return exceptionList;
      // Only Height_1 is validated. The error text from ValidationManager gets the resource value
      // for the Height_1 property as its format argument.
      if (isChecked && !ValidationManager.Instance.Validate<AreaHeightValidation>((object) this.Height_1))
        exceptionList.Add((System.Exception) new AAreaException(string.Format(ValidationManager.Instance.GetErrorContent(), (object) ResourceEmbeddedSrv.Instance.GetPropertyValue(nameof (Height_1))), (List<object>) null));
      return exceptionList;
    }

    public override Dictionary<string, string> GetDataDict()
    {
      Dictionary<string, string> dataDict = base.GetDataDict();
      dataDict[ShareParameterKeys.USAGE_TYPE_NEW] = this.UsageTypeNew?.Code != 0 ? this.UsageTypeNew?.Code.ToString() : string.Empty;
      dataDict[ShareParameterKeys.USAGE_TYPE_PREV] = this.UsageTypePrev?.Code != 0 ? this.UsageTypePrev?.Code.ToString() : string.Empty;
      dataDict[ShareParameterKeys.AREA_BY_USER] = (double) this.AreaByUser != 0.0 ? this.AreaByUser.ToString() : string.Empty;
      // A double's ToString never returns null, so the fallback never applies. A zero height is
      // written as "0", unlike a zero AreaByUser, which becomes empty.
      dataDict[ShareParameterKeys.HEIGHT_1] = this.Height_1.ToString() ?? string.Empty;
      dataDict[ShareParameterKeys.HEIGHT_2] = this.Height_2.ToString() ?? string.Empty;
      dataDict[ShareParameterKeys.APARTMENT_NUM] = this.ApartmentNum ?? string.Empty;
      return dataDict;
    }

    public override async Task<string> GetActualBlockPath()
    {
      return await HostApp.GetSrv<IMuniDataService>().GetActualMuniBlockPath(SD.JERUSALEM_AREA_BLOCK_NAME);
    }
  }
}
