using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Claims;

namespace FENLARIA.MVVM
{
    /// <summary>
    /// Представление модели
    /// </summary>
    public class BaseM : INotifyPropertyChanged
    {
        /// <summary>
        /// Событие изменения
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызов события изменения
        /// </summary>
        /// <param name="propertyName">Имя</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers nothing is called. The name defaults to the calling member's
            // name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Установка свойства
        /// </summary>
        /// <typeparam name="T">Тип</typeparam>
        /// <param name="field">Имя</param>
        /// <param name="value">Значение</param>
        /// <param name="propertyName">Имя</param>
        /// <returns></returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals handles null on either side, and value types are boxed to compare.
            // Equal values leave the field unchanged, raise nothing and return false.
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }    
    }
}
