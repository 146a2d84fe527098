/*
 * Holds a bindable family name: the setter stores the value via SetProperty, then raises
 * FamilyName changed explicitly.
 */
namespace FENLARIA.PL.Models
{
    public class FamilyTypePM : BasePM
    {
        private string _familyName;
        public string FamilyName
        {
            get { return _familyName; }
            set
            {
                SetProperty(ref _familyName, value);
                OnPropertyChanged(nameof(FamilyName));
            }
        }
    }
}
