/*
 * Represents a level in the project tree, with its elevation and whether it has plans, plus text
 * forms of both for display.
 */
using System;
using FENLARIA.Utils;

using RevitDBDocument = Autodesk.Revit.DB.Document;

namespace FENLARIA.PL.Models
{
    public class LevelPM : BasePM
    {
        private double _elevation;
        private bool _isContainsPlans;

        public double Elevation
        {
            get => _elevation;
            set { SetProperty(ref _elevation, value); OnPropertyChanged(nameof(Elevation)); }
        }
        
        public string ConvertedElevation
        {
            get
            {
                // With no active project the delta is 0. Subtraction and rounding happen in feet
                // before conversion: 12.3456 minus 2.0 rounds to 10.35, which is then converted
                // and formatted with N2. Setting Elevation raises no change for this property.
                double delta = ProjectService.ActiveProject?.Data.ElevationDelta ?? 0.0;
                return UnitsConverter.FeetsToMeters(Math.Round(Elevation - delta, 2)).ToString("N2");
            }
        } 

        public bool IsContainsPlans
        {            
            get => _isContainsPlans;
            set
            {
                SetProperty(ref _isContainsPlans, value);
                OnPropertyChanged(nameof(IsContainsPlans));
                // The indicator is derived from this flag, so its change is raised here too.
                OnPropertyChanged(nameof(IsContainsPlansIndicator));
            }
        }

        public string IsContainsPlansIndicator
        {
            get
            {
                return IsContainsPlans ? "●" : "○";
            }    
        }

        public override string ToString()
        {
            // Unlike ConvertedElevation, no delta is subtracted and no rounding happens before
            // conversion.
            return $"{Name}: {UnitsConverter.FeetsToMeters(Elevation).ToString("N2")}";
        }
    }
}
