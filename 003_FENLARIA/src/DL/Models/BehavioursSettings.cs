/*
 * Holds behaviour switches and the validation option list, with defaults set by property
 * initializers and the constructor.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using NLog;
using System.Collections.Generic;


namespace FENLARIA.DL.Models
{
    public class BehavioursSettings
    {

        public bool IsRenameAreaByType { get; set; } = true;
        public bool IsAutomaticUpdate { get; set; } = false;  
        public bool IsAutomaticCheck { get; set; } = false;
        public bool IsValidateOnActiveView { get; set; } = false;
        public bool EnableTableViewDoubleClickNavigation { get; set; } = true;
        public bool IsEnableAllValidations { get; set; } = false;
        public COORD_SYSTEM CoordSystem { get; set; } = COORD_SYSTEM.SHARED;


        /// <summary>
        /// Replace makes Newtonsoft build a new list instead of adding the read items to the list
        /// the constructor already filled. Without it, loading would leave the eight defaults plus
        /// duplicates.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<ValidationOption> ValidationConfiguration { get; set; }

        public BehavioursSettings()
        {
            // Starts with all eight validation options checked, so a new instance has every option
            // checked. An instance loaded from JSON without this key also keeps every option
            // checked.
            ValidationConfiguration = new List<ValidationOption>
            {
                new ValidationOption(VALIDATION_OPTION.DATA_VALIDATION, true),
                new ValidationOption(VALIDATION_OPTION.AREA_DEFINED_VALIDATION, true),
                new ValidationOption(VALIDATION_OPTION.ELLIPSE_VALIDATION, true),
                new ValidationOption(VALIDATION_OPTION.SPLINE_VALIDATION, true),
                new ValidationOption(VALIDATION_OPTION.AREA_BOUNDARY_VALIDATION, true),
                new ValidationOption(VALIDATION_OPTION.DUPLICATED_AREA_ON_VIEWS, true),
                new ValidationOption(VALIDATION_OPTION.VIEW_CROP_BOX_INTERSECTION_ON_SHEET, true),
                new ValidationOption(VALIDATION_OPTION.IMAGE_ON_SHEET, true)
            };
            }

    }
}
