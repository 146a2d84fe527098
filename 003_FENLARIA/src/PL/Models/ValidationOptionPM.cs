/*
 * Pairs one VALIDATION_OPTION value with a checked flag for binding. Both properties store through
 * SetProperty and then raise the property change again by name.
 */
using FENLARIA.DL.Models;

namespace FENLARIA.PL.Models
{
    public class ValidationOptionPM : BaseSettingsViewModel
    {
        private VALIDATION_OPTION _option;
        private bool _isChecked;

        public VALIDATION_OPTION Option
        {
            get => _option;
            set
            {
                SetProperty(ref _option, value);
                OnPropertyChanged(nameof(Option));
            }
        }
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                SetProperty(ref _isChecked, value);
                OnPropertyChanged(nameof(IsChecked));
            }
        }
        /// <summary>
        /// Assigns through the properties rather than the fields, so change notifications fire
        /// during construction as well.
        /// </summary>
        public ValidationOptionPM(VALIDATION_OPTION option, bool isChecked) 
        { 
            Option = option;
            IsChecked = isChecked;
        }
    }
}
