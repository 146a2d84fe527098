/*
 * Holds the user-entered area, two heights and apartment number for a Jerusalem area, with change
 * notification on each field. SetProperty raises PropertyChanged only when the value differs, and
 * each setter then raises it once more unconditionally, so bound views and the owning area are
 * notified on every assignment.
 */
namespace FENLARIA.PL.Models
{
    public class JerusalemAreaDataPM : BaseAreaDataPM
    {
        private double _AreaByUser;
        private double _Height_1;
        private double _Height_2;
        private string _ApartmentNum;

        public double AreaByUser
        {
            get => _AreaByUser;
            set
            {
                SetProperty(ref _AreaByUser, value);
                OnPropertyChanged(nameof(AreaByUser));
            }
        }
        public double Height_1
        {
            get => _Height_1;
            set
            {
                SetProperty(ref _Height_1, value);
                OnPropertyChanged(nameof(Height_1));
            }
        }
        public double Height_2
        {
            get => _Height_2;
            set
            {
                SetProperty(ref _Height_2, value);
                OnPropertyChanged(nameof(Height_2));
            }
        }
        public string ApartmentNum
        {
            get => _ApartmentNum;
            set
            {
                SetProperty(ref _ApartmentNum, value);
                OnPropertyChanged(nameof(ApartmentNum));
            }
        }
    }
}
