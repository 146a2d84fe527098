/*
 * Groups a municipal code list with the file name and version it was loaded under, notifying
 * bindings when any of the three is replaced.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace FENLARIA.PL.Models
{
    public class MuniDataPM : BaseMuniPM
    {
        private string _FileName;
        private string _Version;
        private ObservableCollection<MuniCodePM> _Codes;

        public string FileName
        {
            get => _FileName;
            set
            {
                SetProperty(ref _FileName, value);
                OnPropertyChanged(nameof(FileName));
            }
        }
        public string Version
        {
            get => _Version;
            set
            {
                SetProperty(ref _Version, value);
                OnPropertyChanged(nameof(Version));
            }
        }
        /// <summary>
        /// Replacing the collection raises PropertyChanged; adding or removing items only raises
        /// the collection's own CollectionChanged.
        /// </summary>
        public ObservableCollection<MuniCodePM> Codes
        {
            get => _Codes;
            set
            {
                SetProperty(ref _Codes, value);
                OnPropertyChanged(nameof(Codes));
            }
        }
    }
}
