/*
 * Area business model that carries the area number, the measured area, a new and a previous color
 * and usage type, and checks itself against the enabled validation options. Valid starts from the
 * base model's errors. If all validations are on, it adds one AAreaException per failed check:
 * missing area, spline or ellipse boundary segments, an unclosed boundary, a bad usage type, and
 * the same element in more than one area plan. GetDataDict builds the key-value pairs that
 * GetDataText flattens into one string. Subclasses extend that dictionary and override
 * GetActualBlockPath.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FENLARIA.BL.Validators;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.Models;
using FENLARIA.Exceptions;
using FENLARIA.SL;

namespace FENLARIA.BL.Models
{
  public class BaseAreaBM : BaseBM
  {
    private string number;
    private double area;
    private string hexColorNew;
    private string hexColorPrev;
    private MuniCodeBM usageTypeNew;
    private MuniCodeBM usageTypePrev;

    public string Number
    {
      get => number;
      set => number = value;
    }

    public double Area
    {
      get => area;
      set => area = value;
    }

    public string HexColorNew
    {
      get => hexColorNew;
      set => hexColorNew = value;
    }

    public string HexColorPrev
    {
      get => hexColorPrev;
      set => hexColorPrev = value;
    }

    public MuniCodeBM UsageTypeNew
    {
      get => usageTypeNew;
      set => usageTypeNew = value;
    }

    public MuniCodeBM UsageTypePrev
    {
      get => usageTypePrev;
      set => usageTypePrev = value;
    }

    /// <summary>
    /// Returns the errors collected so far instead of throwing. Any exception in the checks is
    /// caught and logged with the area Id, and the list built up to that point is returned. That
    /// includes First throwing when an option is missing from the validation configuration. The
    /// validationData argument is only used by the duplicated-view check at the end.
    /// </summary>
    public override List<Exception> Valid(BaseValidationData validationData = null)
    {
      IDataService srv = HostApp.GetSrv<IDataService>();
      List<Exception> exceptionList1 = base.Valid();
      // When all validations are disabled, only the base model's errors are returned and no option
      // is read.
      if (!ApplicationSettings.BehavioursSettings.IsEnableAllValidations)
        return exceptionList1;
      try
      {
        bool isChecked1 = ((IEnumerable<ValidationOption>) ApplicationSettings.BehavioursSettings.ValidationConfiguration).First<ValidationOption>((Func<ValidationOption, bool>) (x => x.Option == VALIDATION_OPTION.DATA_VALIDATION)).IsChecked;
        bool isChecked2 = ((IEnumerable<ValidationOption>) ApplicationSettings.BehavioursSettings.ValidationConfiguration).First<ValidationOption>((Func<ValidationOption, bool>) (x => x.Option == VALIDATION_OPTION.AREA_DEFINED_VALIDATION)).IsChecked;
        bool isChecked3 = ((IEnumerable<ValidationOption>) ApplicationSettings.BehavioursSettings.ValidationConfiguration).First<ValidationOption>((Func<ValidationOption, bool>) (x => x.Option == VALIDATION_OPTION.ELLIPSE_VALIDATION)).IsChecked;
        bool isChecked4 = ((IEnumerable<ValidationOption>) ApplicationSettings.BehavioursSettings.ValidationConfiguration).First<ValidationOption>((Func<ValidationOption, bool>) (x => x.Option == VALIDATION_OPTION.SPLINE_VALIDATION)).IsChecked;
        bool isChecked5 = ((IEnumerable<ValidationOption>) ApplicationSettings.BehavioursSettings.ValidationConfiguration).First<ValidationOption>((Func<ValidationOption, bool>) (x => x.Option == VALIDATION_OPTION.AREA_BOUNDARY_VALIDATION)).IsChecked;
        bool isChecked6 = ((IEnumerable<ValidationOption>) ApplicationSettings.BehavioursSettings.ValidationConfiguration).First<ValidationOption>((Func<ValidationOption, bool>) (x => x.Option == VALIDATION_OPTION.DUPLICATED_AREA_ON_VIEWS)).IsChecked;
        // A zero area with the area-defined option reports a missing area. Through the else, it
        // also skips every boundary check, since there is no boundary to test.
        if ((double) Area == 0.0 & isChecked2)
        {
          List<Exception> exceptionList2 = exceptionList1;
          AAreaException aareaException = new AAreaException(ResourceEmbeddedSrv.Instance.GetResource(ResourceKeys.DATA_VALIDATION_NEED_TO_DEFINE_AREA), (List<object>) null);
          exceptionList2.Add((Exception) aareaException);
        }
        else if (isChecked3 | isChecked4 | isChecked5)
        {
          // The boundary is fetched from the data service by this area's Id. A null result skips
          // the three boundary checks without adding an error.
          List<BaseAreaBoundaryLine> areaBoundary = srv.GetAreaBoundary(this.Id);
          if (areaBoundary != null)
          {
            if (isChecked4)
            {
              if (areaBoundary.Any<BaseAreaBoundaryLine>((Func<BaseAreaBoundaryLine, bool>) (x => x is SplineAreaBoundaryLine)))
              {
                List<object> objectList = new List<object>();
                // The offending segments themselves are attached to the exception as its object
                // list.
                objectList.AddRange((IEnumerable<object>) areaBoundary.Where<BaseAreaBoundaryLine>((Func<BaseAreaBoundaryLine, bool>) (x => x is SplineAreaBoundaryLine)));
                List<Exception> exceptionList4 = exceptionList1;
                AAreaException aareaException = new AAreaException(ResourceEmbeddedSrv.Instance.GetResource(ResourceKeys.DATA_VALIDATION_ARE_SPLINE_BORDERS), objectList);
                exceptionList4.Add((Exception) aareaException);
              }
            }
            if (isChecked3)
            {
              if (areaBoundary.Any<BaseAreaBoundaryLine>((Func<BaseAreaBoundaryLine, bool>) (x => x is EllipseAreaBoundaryLine)))
              {
                List<object> objectList = new List<object>();
                objectList.AddRange((IEnumerable<object>) areaBoundary.Where<BaseAreaBoundaryLine>((Func<BaseAreaBoundaryLine, bool>) (x => x is EllipseAreaBoundaryLine)));
                List<Exception> exceptionList3 = exceptionList1;
                AAreaException aareaException = new AAreaException(ResourceEmbeddedSrv.Instance.GetResource(ResourceKeys.DATA_VALIDATION_ARE_ELLIPSE_BORDERS), objectList);
                exceptionList3.Add((Exception) aareaException);
              }
            }
            if (isChecked5)
            {
              // A segment with a null Id marks a gap in the boundary. The start points of those
              // segments, not the segments, are attached so the gaps can be located. For example,
              // two such segments give one exception carrying two points.
              List<BaseAreaBoundaryLine> list = areaBoundary.Where<BaseAreaBoundaryLine>((Func<BaseAreaBoundaryLine, bool>) (x => x.Id == (string) null)).ToList<BaseAreaBoundaryLine>();
              if (list.Count > 0)
              {
                List<BasePoint> list2 = list.Select<BaseAreaBoundaryLine, BasePoint>((Func<BaseAreaBoundaryLine, BasePoint>) (x => x.StartPoint)).ToList<BasePoint>();
                List<object> objectList = new List<object>();
                objectList.AddRange((IEnumerable<object>) list2);
                List<Exception> exceptionList5 = exceptionList1;
                AAreaException aareaException = new AAreaException(ResourceEmbeddedSrv.Instance.GetResource(ResourceKeys.DATA_VALIDATION_AREA_BOUNDARY_NOT_CLOSED), objectList);
                exceptionList5.Add((Exception) aareaException);
              }
            }
          }
        }
        // Both usage types go into one list, null entries included, and AreaUsageTypeValidation
        // judges them together. The error text is read from ValidationManager after that call.
        List<MuniCodeBM> muniCodeBMList = new List<MuniCodeBM>()
        {
          this.UsageTypeNew,
          this.UsageTypePrev
        };
        if (isChecked1 && !ValidationManager.Instance.Validate<AreaUsageTypeValidation>((object) muniCodeBMList))
        {
          List<Exception> exceptionList6 = exceptionList1;
          AAreaException aareaException = new AAreaException(ValidationManager.Instance.GetErrorContent(), (List<object>) null);
          exceptionList6.Add((Exception) aareaException);
        }
        // Runs only when the caller passes validation data. Data of a type other than
        // AreaValidationData ends Valid early, which skips nothing else because this is the last
        // check.
        if (isChecked6 && validationData != null)
        {
          List<BaseAreaPlanBM> baseAreaPlanBmList = new List<BaseAreaPlanBM>();
          AreaValidationData areaValidationData = validationData as AreaValidationData;
          if (areaValidationData == null)
            return exceptionList1;
          foreach (BaseAreaPlanBM areaPlan in areaValidationData.AreaPlans)
          {
            List<BaseAreaBM> areas = areaPlan.Areas;
            // A plan counts when it holds any area with the same ElementId as this one. This area
            // appearing in a single plan gives no error.
            if (areas.Count != 0 && areas.Any<BaseAreaBM>((Func<BaseAreaBM, bool>) (a => a.ElementId == this.ElementId)))
              baseAreaPlanBmList.Add(areaPlan);
          }
          // More than one matching plan is an error. For plans named A and B, the message includes
          // the count 2 and the joined names A, B.
          if (baseAreaPlanBmList.Count > 1)
          {
            List<object> objectList = new List<object>();
            objectList.Add((object) areaValidationData.Building.Name);
            objectList.AddRange(baseAreaPlanBmList.Select<BaseAreaPlanBM, string>((Func<BaseAreaPlanBM, string>) (plan => plan.Name + "; ")));
            string data1 = string.Join(", ", baseAreaPlanBmList.Select<BaseAreaPlanBM, string>((Func<BaseAreaPlanBM, string>) (plan => plan.Name)));
            List<Exception> exceptionList7 = exceptionList1;
            AAreaException aareaException = new AAreaException(string.Format(ResourceEmbeddedSrv.Instance.GetResource(ResourceKeys.DATA_VALIDATION_DUPLICATED_AREA_ON_VIEWS) + $"{baseAreaPlanBmList.Count}" + ResourceEmbeddedSrv.Instance.GetResource(ResourceKeys.DATA_VALIDATION_DUPLICATED_AREA_PLANS) + data1 + ". " + ResourceEmbeddedSrv.Instance.GetResource(ResourceKeys.DATA_VALIDATION_DUPLICATED_AREA_ERROR_MESSAGE), (object) objectList), (List<object>) null);
            exceptionList7.Add((Exception) aareaException);
          }
        }
      }
      catch (Exception ex)
      {
        LogSrv.Instance.Error(ResourceEmbeddedSrv.Instance.GetResource(ResourceKeys.DATA_VALIDATION_AREA_BOUNDARY_VALIDATION) + this.Id + ": " + ex.Message);
      }
      return exceptionList1;
    }

    /// <summary>
    /// The base entries hold only the number, with null stored as an empty string. Subclasses call
    /// this and add their own keys.
    /// </summary>
    public virtual Dictionary<string, string> GetDataDict()
    {
      return new Dictionary<string, string>()
      {
        {
          ShareParameterKeys.NUMBER,
          this.Number ?? string.Empty
        }
      };
    }

    public virtual string GetDataText()
    {
      Dictionary<string, string> dataDict = this.GetDataDict();
      // Each pair becomes the key, VALUE_SEPARATOR and the value, and pairs are joined with
      // PARAMETER_SEPARATOR. A dictionary holding only the number gives the number key,
      // VALUE_SEPARATOR and the number, with no PARAMETER_SEPARATOR.
      return string.Join(SD.PARAMETER_SEPARATOR, dataDict.Select<KeyValuePair<string, string>, string>((Func<KeyValuePair<string, string>, string>) (kvp => kvp.Key + SD.VALUE_SEPARATOR + kvp.Value)));
    }

    /// <summary>
    /// The base area resolves no block and returns an already completed empty path. CommonAreaBM
    /// and JerusalemAreaBM look theirs up by block name.
    /// </summary>
    public virtual Task<string> GetActualBlockPath() => Task.FromResult<string>(string.Empty);
  }
}
