/*
 * Extends the base area model with Tel Aviv fields, adds a height check to validation, writes
 * these fields into the data dictionary and gets the block path from the muni data service.
 */
using System.Runtime.CompilerServices;
using FENLARIA.BL.Validators;
using FENLARIA.DL.Models;
using FENLARIA.Exceptions;
using FENLARIA.SL;

namespace FENLARIA.BL.Models
{
  public class TelAvivAreaBM : BaseAreaBM
  {
    public double AreaIdNum { get; set; }

    public string Apartment { get; set; }

    public double Height { get; set; }

    public string Heter { get; set; }

    public override List<Exception> Valid(BaseValidationData? validationData = null)
    {
      // First throws if the configuration has no DATA_VALIDATION entry.
      bool isDataValidationAchHecked = ApplicationSettings.BehavioursSettings.ValidationConfiguration.First(x => x.Option == VALIDATION_OPTION.DATA_VALIDATION).IsChecked;
      // Base errors are collected first, so they are returned even when all validations are
      // disabled.
      var erorrs = base.Valid();


      if (!ApplicationSettings.BehavioursSettings.IsEnableAllValidations)
        return erorrs;


      if (isDataValidationAchHecked)
      {

        // The error message fills the validation manager's template with the localized height
        // alias.
        if (!ValidationManager.Instance.Validate<AreaHeightValidation>(Height))
          erorrs.Add(
              new AAreaException(
                  string.Format(ValidationManager.Instance.GetErrorContent(),
                          ResourceEmbeddedSrv.Instance.GetPropertyValue(SD.TELAVIV_BM_HEIGHT_ALIAS)))
          );

      }



      return erorrs;
    }

    public override Dictionary<string, string> GetDataDict()
    {
      Dictionary<string, string> retValue = base.GetDataDict();
      // A usage type code of 0 is written as an empty string, and a null usage type writes null.
      retValue[SD.TELAVIV_BM_USAGE_TYPE_NEW] = UsageTypeNew?.Code == 0 ? string.Empty : UsageTypeNew?.Code.ToString();
      retValue[SD.TELAVIV_BM_USAGE_TYPE_PREV] = UsageTypePrev?.Code == 0 ? string.Empty : UsageTypePrev?.Code.ToString();
      retValue[SD.TELAVIV_BM_AREA_ID] = this.AreaIdNum.ToString() ?? string.Empty;
      retValue[SD.TELAVIV_BM_APARTMENT] = this.Apartment ?? string.Empty;
      retValue[SD.TELAVIV_BM_HEIGHT] = this.Height.ToString() ?? string.Empty;
      retValue[SD.TELAVIV_BM_HETER] = this.Heter ?? string.Empty;
      return retValue;
    }

    public override async Task<string> GetActualBlockPath()
    {
      return await HostApp.GetSrv<DL.LocalStorageServices.IMuniDataService>().GetActualMuniBlockPath(SD.TELAVIV_AREA_BLOCK_NAME);
    }

  }
}
