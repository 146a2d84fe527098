/*
 * A view model that exposes a replaceable collection of boundary rule items, raising change
 * notifications when the collection reference is set.
 */
using System.Collections.ObjectModel;
using FENLARIA.PL.AutoBoundary;
namespace FENLARIA.PL.ViewModels.AutoAreaBoundaryViewModels
{
    public class RevitDataSettingsViewModel : BaseViewModel
    {
        private ObservableCollection<AutoAreaBoundaryBaseRulePM> _myProperty;
        public ObservableCollection<AutoAreaBoundaryBaseRulePM> RevitDataSettings
        {
            get { return _myProperty; }
            set
            {
                // SetProperty stores the new collection in _myProperty; the following call then
                // raises a notification under the RevitDataSettings name.
                SetProperty(ref _myProperty, value);
                OnPropertyChanged(nameof(RevitDataSettings));
            }
        }
    }
}
