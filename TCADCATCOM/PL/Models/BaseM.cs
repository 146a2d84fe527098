using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TCADCATCOM.PL.Models
{
    /// <summary>Base of the screen models: change notification for WPF bindings.</summary>
    public class BaseM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>A member-wise copy that starts without the original's change listeners.</summary>
        protected T CloneM<T>() where T : BaseM
        {
            var copy = (T)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }
    }
}
