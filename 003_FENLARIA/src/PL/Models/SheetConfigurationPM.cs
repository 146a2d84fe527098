/*
 * Bindable sheet configuration holding a maximum sheet length and height plus horizontal and
 * vertical offsets as doubles. Setters apply no range checks, so zero or negative values are
 * stored as given. Each setter goes through SetProperty and then raises the change again by name.
 */
namespace FENLARIA.PL.Models
{
    public class SheetConfigurationPM : BaseSettingsViewModel
    {
        private double _maxSheetLength;
        private double _maxSheetHeight;
        private double _horizontalOffet;
        private double _verticalOffet;

        public double MaxSheetLength
        {
            get => _maxSheetLength;
            set
            {
                SetProperty(ref _maxSheetLength, value);
                OnPropertyChanged(nameof(MaxSheetLength));
            }
        }
        public double MaxSheetHeight
        {
            get => _maxSheetHeight;
            set
            {
                SetProperty(ref _maxSheetHeight, value);
                OnPropertyChanged(nameof(MaxSheetHeight));
            }
        }
        /// <summary>
        /// The offsets are not tied to the maximum sizes; nothing here keeps an offset smaller than
        /// the sheet.
        /// </summary>
        public double HorizontalOffet
        {
            get => _horizontalOffet;
            set
            {
                SetProperty(ref _horizontalOffet, value);
                OnPropertyChanged(nameof(HorizontalOffet));
            }
        }
        public double VerticalOffet
        {
            get => _verticalOffet;
            set
            {
                SetProperty(ref _verticalOffet, value);
                OnPropertyChanged(nameof(VerticalOffet));
            }
        }
    }
}
