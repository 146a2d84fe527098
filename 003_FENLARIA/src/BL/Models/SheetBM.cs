/*
 * Models a sheet by number, size and placed-view count, and extends base validation with two sheet
 * checks. When validations are enabled, Valid flags crop boxes that overlap on the sheet, but only
 * if the caller passes SheetValidationData listing more than one view. It also flags any image
 * placed on the sheet. Each hit becomes an AAreaException whose text joins localized resource
 * parts with the sheet number and name.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using FENLARIA.Application.Services;
using FENLARIA.BL.Validators;
using FENLARIA.DL;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.RevitAccess;
using FENLARIA.Exceptions;
using FENLARIA.SL;
#nullable disable
namespace FENLARIA.BL.Models
{
    public class SheetBM : BaseBM
    {
        public string Number { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Width measured in document measurement units (meters etc.)
        /// </summary>
        public double Width { get; set; } = 0;
        /// <summary>
        /// Count of views that are placed on sheet
        /// </summary>
        public int ViewsCount { get; set; } = 0;
        public override List<Exception> Valid(BaseValidationData validationData = null)
        {
            IDataService dataService = HostApp.GetSrv<IDataService>();
            IViewCropOnSheetOverlapService viewCropOverlapSrv = HostApp.GetSrv<IViewCropOnSheetOverlapService>();

            List<Exception> result = base.Valid();
            if (!ApplicationSettings.BehavioursSettings.IsEnableAllValidations)
            {
                return result;
            }

            // Both option flags are read with First before either check runs, so a configuration
            // missing either entry throws even when only the other check is wanted.
            bool isEnableViewCropIntersectionValidation = ApplicationSettings.BehavioursSettings.ValidationConfiguration
                .First(x => x.Option == DL.Models.VALIDATION_OPTION.VIEW_CROP_BOX_INTERSECTION_ON_SHEET).IsChecked;

            bool isEnableImgIntersectionValidation = ApplicationSettings.BehavioursSettings.ValidationConfiguration
                .First(x => x.Option == DL.Models.VALIDATION_OPTION.IMAGE_ON_SHEET).IsChecked;

            // Validation of intersected views on sheet
            if (isEnableViewCropIntersectionValidation)
            {
                // Null validation data, or any other validation data type, skips the overlap check
                // without an error.
                SheetValidationData sheetValData = validationData as SheetValidationData;
                if (sheetValData != null)
                {
                    // A null list counts as empty, and with fewer than two views nothing can
                    // overlap. The list only gates the check, since the service is queried by the
                    // sheet's own Id.
                    if ((sheetValData.ViewsIds ?? new List<string>()).Count > 1)
                    {
                        bool isIntersect = viewCropOverlapSrv.HasOverlappingCropsOnSheet(Id, out _);
                        if (isIntersect)
                        {
                            AAreaException ex = new AAreaException(ResourceEmbeddedSrv.Instance.GetResource("SheetViewsIntersectedEx_1") + Number + "'" + Name + ResourceEmbeddedSrv.Instance.GetResource("SheetViewsIntersectedEx_2"));
                            result.Add(ex);
                        }
                    }
                }
            }

            // Validation of intersected graphic images on sheet
            if (isEnableImgIntersectionValidation)
            {
                IRevitElementRepository revitSrv = HostApp.GetSrv<IRevitElementRepository>();
                // One or more images on the sheet produce a single error, whatever the count.
                if (revitSrv.GetImageCounOnSheet(Id) > 0)
                {
                    // Reuses the first part of the view-overlap message with an image-specific
                    // ending.
                    AAreaException ex = new AAreaException(ResourceEmbeddedSrv.Instance.GetResource("SheetViewsIntersectedEx_1") + Number + "'" + Name + ResourceEmbeddedSrv.Instance.GetResource("SheetImgIntersectedEx_2"));
                    result.Add(ex);
                }
            }

            return result;
        }
    }
}
