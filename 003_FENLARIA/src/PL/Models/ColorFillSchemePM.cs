/*
 * Holds a color fill scheme for binding: a name plus two string identifiers, Id and ElementId,
 * whose setters raise PropertyChanged on every assignment. Nothing here ties the two identifiers
 * together or checks them.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace FENLARIA.PL.Models
{
    public class ColorFillSchemePM : ObservableObject
    {
        private string _name;
        private string _id;
        private string _elementId;

        public string Name
        {
            get => _name;
            set { SetProperty(ref _name, value); OnPropertyChanged(nameof(Name)); }
        }

        public string Id
        {
            get => _id;
            set { SetProperty(ref _id, value); OnPropertyChanged(nameof(Id)); }
        }

        public string ElementId
        {
            get => _elementId;
            set { SetProperty(ref _elementId, value); OnPropertyChanged(nameof(ElementId)); }
        }
    }
}
