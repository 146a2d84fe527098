/*
 * Pairs one validation kind with whether it is enabled; BehavioursSettings builds its default list
 * from these.
 */
using Newtonsoft.Json;

namespace FENLARIA.DL.Models
{
    public class ValidationOption
    {
        public VALIDATION_OPTION Option { get; set; }
        public bool IsChecked { get; set; }

        public ValidationOption(VALIDATION_OPTION option, bool isChecked)
        {
            Option = option;
            IsChecked = isChecked;
        }


    }
}
