/*
 * Bindable checkbox entry holding a name and a checked flag. Each setter stores the value and
 * raises a change notification through the inherited view-model base, even when the value is
 * unchanged.
 */
using FENLARIA.PL.ViewModels;

namespace FENLARIA.PL.Models
{
    public class CheckBoxItem : BasePageViewModel
    {
        private bool _isChecked;
        private string _name;


        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
    }
}
