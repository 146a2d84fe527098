/*
 * Exposes a replaceable collection of rule objects for binding, and sends property-change
 * notifications whenever the whole collection is set.
 */
using System.Collections.ObjectModel;
using FENLARIA.PL.AutoBoundary;

namespace FENLARIA.PL.ViewModels.AutoAreaBoundaryViewModels
{
    public class AlgorithmRulesViewModel : BaseViewModel
    {
        private ObservableCollection<AutoAreaBoundaryBaseRulePM> _algorithmRules;

        public ObservableCollection<AutoAreaBoundaryBaseRulePM> AlgorithmRules
        {
            get => _algorithmRules;
            set
            {
                // This setter runs only when the whole collection is replaced; item adds and
                // removes are reported by the ObservableCollection's own CollectionChanged event.
                SetProperty(ref _algorithmRules, value, nameof(AlgorithmRules));
                OnPropertyChanged(nameof(AlgorithmRules));
            }
        }
    }
}
