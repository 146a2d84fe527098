/*
 * Represents one municipal usage code with its number, name and display color, and defines its
 * text form and equality.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace FENLARIA.PL.Models
{
    public class MuniCodePM : BaseMuniPM
    {
        private int _Code;
        public string _name;
        private string _color;

        public int Code
        {
            get => _Code;
            set
            {
                SetProperty(ref _Code, value);
                OnPropertyChanged(nameof(Code));
                OnPropertyChanged(nameof(Code));
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
                OnPropertyChanged(nameof(Name));
            }
        }
        /// <summary>
        /// The setter assigns and raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public string Color
        {
            get => _color;
            set
            {
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// A code of 0 shows the name alone; Code 12 with Name "Shop" gives "12 - Shop".
        /// </summary>
        public override string ToString()
        {
            if (Code == 0)
            {
                return Name;
            }
            return $"{Code} - {Name}";
        }

        /// <summary>
        /// Equality uses Name and Code only, so two codes differing just in Color are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is MuniCodePM code &&
                   Name == code.Name &&
                   Code == code.Code;
        }

        /// <summary>
        /// The hash is built from the same Code and Name pair used by Equals, so equal codes give
        /// equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return ($"{Code}-{Name}").GetHashCode();
        }
    }
}
