/*
 * Holds the Tel Aviv area fields: identification number, apartment, height and permit text. Each
 * setter calls SetProperty, which notifies only on a real change, then raises PropertyChanged
 * again unconditionally, so the owning area and bound views hear of every assignment.
 */
namespace FENLARIA.PL.Models
{
    public class TelAvivAreaDataPM : BaseAreaDataPM
    {
        private double _AreaIdNum;
        private string _Apartment;
        private double _Height;
        private string _Heter;


        public double AreaIdNum
        {
            get => _AreaIdNum;
            set
            {
                SetProperty(ref _AreaIdNum, value);
                OnPropertyChanged(nameof(AreaIdNum));
            }
        }
        public string Apartment
        {
            get => _Apartment;
            set
            {
                SetProperty(ref _Apartment, value);
                OnPropertyChanged(nameof(Apartment));
            }
        }
        public double Height
        {
            get => _Height;
            set
            {
                SetProperty(ref _Height, value);
                OnPropertyChanged(nameof(Height));
            }
        }
        public string Heter
        {
            get => _Heter;
            set
            {
                SetProperty(ref _Heter, value);
                OnPropertyChanged(nameof(Heter));
            }
        }
    }
}
