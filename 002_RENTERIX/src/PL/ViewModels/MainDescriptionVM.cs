/*
 * View model holding a single error-message string, with change notification raised on every set
 * so a bound view can refresh.
 */
using Autodesk.Revit.DB;

namespace RENTERIX.PL.ViewModels
{
    public class MainDescriptionVM : BaseVM
    {

        private string _errMassege;
        public string ErrMassege
        {
            get => _errMassege;
            set
            {
                SetProperty(ref _errMassege, value, nameof(ErrMassege));
                OnPropertyChanged(nameof(ErrMassege));
            }
        }
    }
}
